// How a caller uses KGnProgr: Example.exe <base address> <user> <password>
using System;
using KGnProgrBD;

namespace Example
{
    static class Program
    {
        static void Print(object rows)
        {
            foreach (object[] row in (object[])rows)
            {
                Console.WriteLine("  " + string.Join(" | ", row));
            }
        }

        static int Main(string[] args)
        {
            KGnProgr kgn = new KGnProgr();
            // Must come before any other call; without it calls throw COMException.
            kgn.Set_Appserver(args[0], "KGnProgrWCF");
            object user;
            string error;
            // Returns 1 with the reason in error when the user or password is rejected.
            int login = kgn.ProgramLogin(new object[] { args[1], args[2] }, out user, out error);
            Console.WriteLine("ProgramLogin: " + login);
            if (login == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("User: " + string.Join(" | ", (object[])user));
            Console.WriteLine("Server date: " + kgn.BuscarFechaServidor());
            Console.WriteLine("Providers: " + string.Join(", ", (object[])kgn.AS_GetProviderNames()));

            int recsOut;
            object param = DBNull.Value;
            object owner = null;
            // Count -1 returns every row, an empty CommandText reads the whole PROGRAMAS table,
            // and DBNull.Value passes no parameters.
            object programs = kgn.AS_GetRecords("PROGRAMAS", -1, out recsOut, 0, "", ref param, ref owner);
            Console.WriteLine("PROGRAMAS (" + recsOut + " rows):");
            Print(programs);

            // First column of the first row; this throws when PROGRAMAS has no rows.
            object code = ((object[])((object[])programs)[0])[0];
            object rows;
            kgn.EjecutarSQL(new object[] { "SELECT CODIGO, SALIDAS FROM PROGRAMAS WHERE CODIGO = ?", code }, out rows, out error);
            Console.WriteLine("EjecutarSQL for " + code + ":");
            Print(rows);
            kgn.Dispose();
            return 0;
        }
    }
}
