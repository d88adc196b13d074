// Stand-in for the program service that KGnProgrBD calls: the real server can't be had here.
// Each session keeps its logged-in user and its company; the data lives in one SQLite database
// for the whole process, made from datos.sql. Every answer is computed from the input and the data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KGnProgrBD.ServiceReference;
using Mono.Data.Sqlite;

namespace ProgramService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Service : IProgramService
    {
        static readonly SqliteConnection Db = Open();
        string user;
        object company;

        static SqliteConnection Open()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (StreamReader sql = new StreamReader(typeof(Service).Assembly.GetManifestResourceStream("datos.sql")))
            using (SqliteCommand command = new SqliteCommand(sql.ReadToEnd(), db))
            {
                command.ExecuteNonQuery();
            }
            return db;
        }

        /// <summary>
        /// Runs sql with the values bound in order to its ? marks and returns the rows, each an
        /// object[] with NULLs as null.
        /// </summary>
        static object[] Run(string sql, IEnumerable<object> values, out int affected)
        {
            lock (Db)
            {
                using (SqliteCommand command = new SqliteCommand(sql, Db))
                {
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        List<object> rows = new List<object>();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        affected = reader.RecordsAffected;
                        return rows.ToArray();
                    }
                }
            }
        }

        static object[] Run(string sql, params object[] values)
        {
            int affected;
            return Run(sql, values, out affected);
        }

        static string Name(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        static string Marks(object[] values)
        {
            return string.Join(", ", values.Select(v => "?"));
        }

        static object[] FirstColumn(object[] rows)
        {
            return rows.Select(row => ((object[])row)[0]).ToArray();
        }

        /// <summary>The rows of table whose first column is one of keys.</summary>
        static object[] RowsByKey(string table, object[] keys)
        {
            object key = FirstColumn(Run("SELECT name FROM pragma_table_info(?) WHERE cid = 0", table)).Single();
            return Run("SELECT * FROM " + Name(table) + " WHERE " + Name((string)key) + " IN (" + Marks(keys) + ")", keys);
        }

        void CheckSession()
        {
            if (user == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckSession();
            List<object> failed = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Run("INSERT INTO " + Name(ProviderName) + " VALUES (" + Marks(row) + ")", row);
                }
                catch (SqliteException)
                {
                    failed.Add(row);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckSession();
            object[] values = Params == null || (Params.Length == 1 && "".Equals(Params[0])) ? new object[0] : Params;
            object[] rows = Run(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Name(ProviderName) : CommandText, values);
            if (Count >= 0)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckSession();
            return RowsByKey(ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            CheckSession();
            return FirstColumn(Run("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckSession();
            return FirstColumn(Run("SELECT name FROM pragma_table_info(?) ORDER BY cid", ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckSession();
            return RowsByKey(ProviderName, new[] { Row }).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckSession();
            object[] values = Params as object[] ?? (Params == null || "".Equals(Params) ? new object[0] : new[] { Params });
            int affected;
            Run(CommandText, values, out affected);
            OwnerData = affected;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] rows = Run("SELECT CODIGO, NOMBRE FROM USUARIOS WHERE CODIGO = ? AND CLAVE = ?", pDataIN[0], pDataIN[1]);
            if (rows.Length == 0)
            {
                pDataOUT = null;
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            pDataOUT = (object[])rows[0];
            pStError = "";
            user = (string)pDataOUT[0];
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckSession();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckSession();
            int affected;
            Run("UPDATE PROGRAMAS SET SALIDAS = SALIDAS + 1 WHERE CODIGO = ?", new object[] { pStCodProg }, out affected);
            if (affected == 0)
            {
                throw new FaultException("Programa no encontrado: " + pStCodProg);
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckSession();
            pDataOUT = pArrPrograma.Select(code => FirstColumn(Run("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", code)))
                .Select(ruta => ruta.Length == 0 ? "" : ruta[0] + " " + pStParams).ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckSession();
            return Convert.ToInt32(FirstColumn(Run("INSERT INTO RMT (DATOS) VALUES (?); SELECT last_insert_rowid()", string.Join("|", pDataIN)))[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckSession();
            if (Run("SELECT CODIGO FROM EMPRESAS WHERE CODIGO = ?", pDataIN[0]).Length == 0)
            {
                throw new FaultException("Empresa no encontrada: " + pDataIN[0]);
            }
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckSession();
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }
    }
}
