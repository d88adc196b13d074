using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KGnProgrBD.Tests
{
    /// <summary>
    /// Drives KGnProgr as a caller does, against the stand-in program service hosted in-process on
    /// a free loopback port. The stand-in's database lives as long as the process.
    /// </summary>
    public class KGnProgrTests : IDisposable
    {
        /// <summary>
        /// Calls on a session the service no longer holds fail with a COMException whose message
        /// ends with this text, so tests match it with EndsWith.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly string address;
        ServiceHost host;
        readonly KGnProgr kgn = new KGnProgr();
        object owner;

        public KGnProgrTests()
        {
            // Port 0 lets the OS pick a free loopback port. The listener is stopped again so the
            // service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            address = "net.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            // xUnit builds a new instance per test, so each test gets its own host and port. All
            // tests still share the one database.
            host = ProgramService.Program.Start(address);
            kgn.Set_Appserver(address, "KGnProgrWCF");
        }

        public void Dispose()
        {
            kgn.Dispose();
            host.Abort();
        }

        int Login(string password, out object data, out string error)
        {
            return kgn.ProgramLogin(new object[] { "ADMIN", password }, out data, out error);
        }

        void Login()
        {
            object data;
            string error;
            Assert.Equal(0, Login("admin123", out data, out error));
        }

        /// <summary>
        /// A new host holds no sessions, so the client's logged-in session is gone while the
        /// address and the data stay.
        /// </summary>
        void RestartService()
        {
            host.Close();
            host = ProgramService.Program.Start(address);
        }

        object[] Sql(params object[] sqlAndValues)
        {
            object rows;
            string error;
            Assert.Equal(0, kgn.EjecutarSQL(sqlAndValues, out rows, out error));
            return (object[])rows;
        }

        object GetRecords(string provider, int count, string commandText, ref object param)
        {
            int recsOut;
            object rows = kgn.AS_GetRecords(provider, count, out recsOut, 0, commandText, ref param, ref owner);
            Assert.Equal(((object[])rows).Length, recsOut);
            return rows;
        }

        [Fact]
        public void ProgramLogin()
        {
            object data;
            string error;
            Assert.Equal(0, Login("admin123", out data, out error));
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, data);
            Assert.Equal("", error);
            Assert.Equal(1, Login("mala", out data, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void AS_GetRecords()
        {
            Login();
            object param = new object[] { 1 };
            // Count 2 keeps only the first two matching rows, and the ? takes the 1 from param.
            object rows = GetRecords("", 2, "SELECT CODIGO FROM PROGRAMAS WHERE SALIDAS < ? ORDER BY CODIGO", ref param);
            Assert.Equal(new object[] { new object[] { "NOMINA" }, new object[] { "REPORT" } }, rows);
            Assert.Equal("", param);
            param = DBNull.Value;
            // Count -1 means no limit; DBNull.Value and a null CommandText read the whole table.
            Assert.Equal(3, ((object[])GetRecords("PROGRAMAS", -1, null, ref param)).Length);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            Login();
            int errors;
            object delta = new object[] { new object[] { 10, "Filial Sur" } };
            // With no failed rows the result is DBNull.Value.
            Assert.Equal(DBNull.Value, kgn.AS_ApplyUpdates("EMPRESAS", delta, -1, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { new object[] { "Filial Sur" } }, Sql("SELECT NOMBRE FROM EMPRESAS WHERE CODIGO = ?", 10));
            delta = new object[] { new object[] { 10, "Repetida" }, new object[] { 11, "Filial Este" } };
            // Key 10 already exists, so only that row comes back and counts as an error; row 11 is
            // still added.
            Assert.Equal(new object[] { new object[] { 10, "Repetida" } }, kgn.AS_ApplyUpdates("EMPRESAS", delta, -1, out errors, ref owner));
            Assert.Equal(1, errors);
            RestartService();
            delta = new object[] { new object[] { 12, "Filial Oeste" } };
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => kgn.AS_ApplyUpdates("EMPRESAS", delta, -1, out errors, ref owner)).Message);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            Login();
            Assert.Equal(new object[] { "EMPRESAS", "PROGRAMAS", "RMT", "USUARIOS" }, kgn.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams()
        {
            Login();
            Assert.Equal(new object[] { "CODIGO", "RUTA", "SALIDAS" }, kgn.AS_GetParams("PROGRAMAS", ref owner));
        }

        [Fact]
        public void AS_RowRequest()
        {
            Login();
            // SQLite integers come back as long, hence 2L.
            Assert.Equal(new object[] { 2L, "Filial Norte" }, kgn.AS_RowRequest("EMPRESAS", 2, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest()
        {
            Login();
            object rows = kgn.AS_DataRequest("USUARIOS", new object[] { "MGOMEZ", "NADIE" });
            Assert.Equal(new object[] { new object[] { "MGOMEZ", "secreto", null } }, rows);
        }

        [Fact]
        public void AS_Execute()
        {
            Login();
            // The text is bound as a value, not run: it ends up in DATOS, and owner receives the
            // affected row count.
            object param = new object[] { "INSERT INTO RMT (DATOS) VALUES ('ejecutado')" };
            kgn.AS_Execute("RMT", "UPDATE RMT SET DATOS = ? WHERE ID = 1", ref param, ref owner);
            Assert.Equal(1, owner);
            Assert.Equal(new object[] { new object[] { "INSERT INTO RMT (DATOS) VALUES ('ejecutado')" } }, Sql("SELECT DATOS FROM RMT WHERE ID = 1"));
        }

        [Fact]
        public void Generic()
        {
            Login();
            object data;
            Assert.Equal(2, kgn.Generic(new object[] { "a", 5 }, out data));
            // User and company come first; company is null until AsignaEmpresa.
            Assert.Equal(new object[] { "ADMIN", null, "a", 5 }, data);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Assert.InRange(kgn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            Login();
            // The database is shared by all tests, so the count is read first instead of assumed.
            long before = (long)((object[])Sql("SELECT SALIDAS FROM PROGRAMAS WHERE CODIGO = 'CONTAB'")[0])[0];
            kgn.ActualizarSalidas("CONTAB");
            Assert.Equal(new object[] { new object[] { before + 1 } }, Sql("SELECT SALIDAS FROM PROGRAMAS WHERE CODIGO = 'CONTAB'"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            Login();
            object paths;
            kgn.BuscarPathProgramaArreglo(new object[] { "REPORT", "OTRO", "NOMINA" }, "/p 1", "A", "ADMIN", out paths);
            // An unknown code gives an empty string in its place.
            Assert.Equal(new object[] { @"C:\Programas\Reportes.exe /p 1", "", @"C:\Programas\Nomina.exe /p 1" }, paths);
        }

        [Fact]
        public void GenerarRMT()
        {
            Login();
            int id = kgn.GenerarRMT(new object[] { "NOMINA", 7, null });
            Assert.Equal(new object[] { new object[] { "NOMINA|7|" } }, Sql("SELECT DATOS FROM RMT WHERE ID = ?", id));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            Login();
            kgn.AsignaEmpresa(new object[] { 2 });
            object data;
            kgn.Generic(new object[0], out data);
            Assert.Equal(new object[] { "ADMIN", 2 }, data);
        }

        [Fact]
        public void EjecutarSQL()
        {
            Login();
            Assert.Equal(new object[] { new object[] { "Juan Pérez" } }, Sql("SELECT NOMBRE FROM USUARIOS WHERE CODIGO = ?", "JPEREZ"));
            object rows;
            string error;
            // A SQL error comes back as 1 with the SQLite message instead of an exception.
            Assert.Equal(1, kgn.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out rows, out error));
            Assert.Contains("no such table: NADA", error);
            RestartService();
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => kgn.EjecutarSQL(new object[] { "SELECT 1" }, out rows, out error)).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            kgn.Dispose();
            Assert.Throws<COMException>(() => kgn.BuscarFechaServidor());
        }

        [Fact]
        public void AServiceFaultReachesTheCallerWithItsText()
        {
            // The text of a service fault becomes the whole COMException message, with nothing
            // added.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => kgn.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void CallBeforeSet_AppserverIsACOMException()
        {
            object data;
            Assert.Throws<COMException>(() => new KGnProgr().Generic(new object[0], out data));
        }

        [Fact]
        public void AfterARestartReconnectingCallsLogInAgain()
        {
            Login();
            RestartService();
            object param = "";
            // The call succeeds on the new session. Count 9 is above the three users, so all three
            // come back.
            Assert.Equal(3, ((object[])GetRecords("USUARIOS", 9, "", ref param)).Length);
        }

        [Fact]
        public void AfterARestartOtherCallsReportInactivity()
        {
            Login();
            RestartService();
            object data;
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => kgn.Generic(new object[0], out data)).Message);
            // Set_Appserver and a fresh login make the client usable again.
            kgn.Set_Appserver(address, "KGnProgrWCF");
            Login();
            RestartService();
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => kgn.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void AReconnectWhoseLoginFailsRaisesTheServerText()
        {
            object data;
            string error;
            Login("mala", out data, out error);
            RestartService();
            object param = "";
            // The reconnect retries the last login, whose password was wrong, and raises that
            // login error as the message.
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => GetRecords("USUARIOS", -1, "", ref param)).Message);
        }
    }
}
