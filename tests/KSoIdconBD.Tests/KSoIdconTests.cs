using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using KSoIdconBD;
using Mono.Data.Sqlite;
using Xunit;

namespace KSoIdconBD.Tests
{
    /// <summary>
    /// Each test calls KSoIdcon as a client program does, against the application server stand-in
    /// started here on a free port with a new database.
    /// </summary>
    public class KSoIdconTests : IDisposable
    {
        private readonly int port;
        /// <summary>
        /// A GUID name gives each test instance its own database file, so tests share no tables.
        /// </summary>
        private readonly string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private ServiceHost server;
        /// <summary>
        /// Passed by ref as OwnerData to the AS_ calls; no test reads it back.
        /// </summary>
        private object owner = null;

        public KSoIdconTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = AppServer.Program.Start(port, database);
        }

        public void Dispose()
        {
            server.Close();
            File.Delete(database);
        }

        private KSoIdcon Connect()
        {
            var client = new KSoIdcon();
            client.Set_Appserver("127.0.0.1", port.ToString());
            return client;
        }

        private KSoIdcon Login()
        {
            var client = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return client;
        }

        private static object[] Sql(KSoIdcon client, params object[] statement)
        {
            object rows;
            string error;
            Assert.Equal(0, client.EjecutarSQL(statement, out rows, out error));
            return (object[])rows;
        }

        /// <summary>
        /// Gives the client's channel a one-second timeout and locks the database for two seconds,
        /// so the server runs the client's next write only after the client has timed out.
        /// </summary>
        private void DelayServerPastTimeout(KSoIdcon client)
        {
            // Reads KSoIdcon's non-public field named com as the WCF channel, because the timeout
            // has to be set on the channel the client already uses.
            object channel = typeof(KSoIdcon).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
            var connection = new SqliteConnection("Data Source=" + database + ";Enlist=N");
            connection.Open();
            // BEGIN EXCLUSIVE holds the database lock until the connection is disposed two seconds
            // later, which is longer than the one-second timeout.
            new SqliteCommand("BEGIN EXCLUSIVE", connection).ExecuteNonQuery();
            // The disposal is not awaited, so the caller's next call starts while the lock is
            // still held.
            Task.Delay(2000).ContinueWith(t => connection.Dispose());
        }

        private static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        [Fact]
        public void ProgramLoginAcceptsAUserAndRejectsAnEmptyOne()
        {
            var client = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Contains("no valido", error);
        }

        [Fact]
        public void EjecutarSQLReturnsRowsOrTheError()
        {
            var client = Login();
            Sql(client, "CREATE TABLE T (A, B)");
            Sql(client, "INSERT INTO T VALUES (?, ?)", "x", 2);
            // The row ('x', 2) comes back as the single string "x\t2".
            Assert.Equal(new object[] { "x\t2" }, Sql(client, "SELECT A, B FROM T"));
            object rows;
            string error;
            // A missing table is reported through result 1 and the error text, not through an
            // exception.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out rows, out error));
            Assert.Contains("NADA", error);
            DelayServerPastTimeout(client);
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "INSERT INTO T VALUES ('y', 3)" }, out rows, out error));
            Thread.Sleep(2000);
            // Once the lock is released, the server finishes the insert; exactly one y row shows
            // that the statement ran once and was not sent again.
            Assert.Equal(new object[] { "x\t2", "y\t3" }, Sql(client, "SELECT A, B FROM T"));
        }

        [Fact]
        public void AS_GetRecordsLimitsRowsToCount()
        {
            var client = Login();
            Sql(client, "CREATE TABLE T (A)");
            Sql(client, "INSERT INTO T VALUES (1), (2), (3)");
            object parameters = DBNull.Value;
            int recsOut;
            // Count 2 against three rows shows the limit, while the DBNull parameters and the null
            // command text make the call read the whole table.
            object packet = client.AS_GetRecords("T", 2, out recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(2, recsOut);
            Assert.Equal("1\n2", Text(packet));
        }

        [Fact]
        public void AS_ApplyUpdatesStoresRowsAndCountsRefusedOnes()
        {
            var client = Login();
            Sql(client, "CREATE TABLE T (A PRIMARY KEY, B)");
            int errors;
            // When no rows are refused, the client returns DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("T", Encoding.UTF8.GetBytes("1\ta\n2\tb"), -1, out errors, ref owner));
            Assert.Equal(0, errors);
            // Key 1 already exists, so that line breaks the primary key and is refused, while the
            // line with key 3 is stored.
            object refused = client.AS_ApplyUpdates("T", Encoding.UTF8.GetBytes("1\tc\n3\td"), -1, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Equal("1\tc", Text(refused));
            Assert.Equal(new object[] { "1\ta", "2\tb", "3\td" }, Sql(client, "SELECT * FROM T ORDER BY A"));
            DelayServerPastTimeout(client);
            Assert.Throws<COMException>(() => client.AS_ApplyUpdates("T", Encoding.UTF8.GetBytes("4\te"), -1, out errors, ref owner));
            Thread.Sleep(2000);
            // A single row with key 4 means the timed-out delta was applied once, after the lock
            // was released.
            Assert.Equal(new object[] { "4\te" }, Sql(client, "SELECT * FROM T WHERE A = '4'"));
        }

        [Fact]
        public void AS_GetProviderNamesAndAS_GetParamsDescribeTheTables()
        {
            var client = Login();
            Sql(client, "CREATE TABLE T (A, B)");
            Assert.Equal("PROGRAMAS,RMT,SALIDAS,T", client.AS_GetProviderNames());
            Assert.Equal("A\tB", Text(client.AS_GetParams("T", ref owner)));
        }

        [Fact]
        public void AS_RowRequestFindsTheRowByItsFirstField()
        {
            var client = Login();
            Sql(client, "CREATE TABLE T (A, B)");
            Sql(client, "INSERT INTO T VALUES ('1', 'a'), ('2', 'b')");
            // Only the first field of the row packet, 2, selects the row; the second field is not
            // read.
            Assert.Equal("2\tb", Text(client.AS_RowRequest("T", Encoding.UTF8.GetBytes("2\t?"), 0, ref owner)));
        }

        [Fact]
        public void AS_ExecuteRunsTheCommandWithItsParameter()
        {
            var client = Login();
            Sql(client, "CREATE TABLE T (A)");
            object parameter = "x";
            client.AS_Execute("T", "INSERT INTO T VALUES (?)", ref parameter, ref owner);
            Assert.Equal(new object[] { "x" }, Sql(client, "SELECT A FROM T"));
        }

        [Fact]
        public void AS_DataRequestWithDBNullCountsTheRows()
        {
            var client = Login();
            Sql(client, "CREATE TABLE T (A)");
            Sql(client, "INSERT INTO T VALUES (1), (2)");
            // SQLite's COUNT(*) arrives as a long, hence 2L.
            Assert.Equal(2L, client.AS_DataRequest("T", DBNull.Value));
        }

        [Fact]
        public void GenericWithDBNullReturnsTheSessionAfterAsignaEmpresa()
        {
            var client = Login();
            client.AsignaEmpresa(new object[] { "E1" });
            object dataOut;
            // The result is the length of dataOut: the user, the company, and one entry for the
            // DBNull argument, which comes back as an empty string.
            Assert.Equal(3, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "E1", "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerClock()
        {
            Assert.InRange(Connect().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheExit()
        {
            var client = Login();
            client.ActualizarSalidas("P1");
            Assert.Equal(new object[] { "P1\tana" }, Sql(client, "SELECT PROGRAMA, USUARIO FROM SALIDAS"));
        }

        [Fact]
        public void BuscarPathProgramaArregloFindsEachPath()
        {
            var client = Login();
            Sql(client, "INSERT INTO PROGRAMAS VALUES ('P1', 'c:\\p1.exe')");
            object paths;
            // P2 has no row in PROGRAMAS, so its path comes back empty.
            client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "", "ana", out paths);
            Assert.Equal(new object[] { "c:\\p1.exe", "" }, (object[])paths);
        }

        [Fact]
        public void GenerarRMTCountsTheCompanyRows()
        {
            var client = Login();
            client.AsignaEmpresa(new object[] { "E1" });
            // Returns how many RMT rows the current company has after this one is added, so 1 and
            // then 2; the data items are stored joined by tabs.
            Assert.Equal(1, client.GenerarRMT(new object[] { "a", "b" }));
            Assert.Equal(2, client.GenerarRMT(new object[] { "c" }));
            Assert.Equal(new object[] { "E1\tana\ta\tb", "E1\tana\tc" }, Sql(client, "SELECT * FROM RMT"));
        }

        [Fact]
        public void AServerFaultReachesTheCallerAsACOMException()
        {
            var error = Assert.Throws<COMException>(() => Connect().AS_GetProviderNames());
            Assert.Contains("iniciar sesion", error.Message);
        }

        [Fact]
        public void EjecutarSQLReconnectsAndLogsInAgainAfterTheServerRestarts()
        {
            var client = Login();
            server.Close();
            // Using the same port and database keeps the client's address and the earlier tables
            // valid, but the new host starts a session with no user.
            server = AppServer.Program.Start(port, database);
            // Mono reports the dropped connection as a timeout, so the statement is not sent again
            // and the next call runs on the rebuilt channel with the login replayed.
            object rows;
            string error;
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out rows, out error));
            Assert.Equal(new object[] { "1" }, Sql(client, "SELECT 1"));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var client = Login();
            client.Dispose();
            // After Dispose, even a call that needs no login fails with a COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
