// Stand-in for the application server: each operation of IKSoIdconWCF computed on an SQLite
// database. A packet is a byte[] of UTF-8 text, one row a line, fields separated by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KSoIdconBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    // Mono's WCF sends a FaultException's own message only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KSoIdconService : IKSoIdconWCF
    {
        public static string Database;
        private string user;
        private string company;

        /// <summary>
        /// Runs one statement with positional parameters and returns its rows, database NULL as
        /// null; an SQLite error becomes a FaultException with its message.
        /// </summary>
        public static List<object[]> Run(string sql, params object[] values)
        {
            try
            {
                using (var connection = new SqliteConnection("Data Source=" + Database))
                using (var command = new SqliteCommand(sql, connection))
                {
                    connection.Open();
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    }
                    var rows = new List<object[]>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return rows;
                }
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        private static object Scalar(string sql, params object[] values)
        {
            return Run(sql, values).Select(r => r[0]).FirstOrDefault();
        }

        private static string Quote(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

        private static byte[] Packet(IEnumerable<object[]> rows)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", rows.Select(r => string.Join("\t", r))));
        }

        private static string[][] Lines(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet).Split('\n').Where(l => l != "")
                .Select(l => l.Split('\t')).ToArray();
        }

        private static object Item(object[] values, int index)
        {
            return values != null && values.Length > index ? values[index] : null;
        }

        private void CheckLogin()
        {
            if (user == null)
            {
                throw new FaultException("Debe iniciar sesion antes de llamar al servidor");
            }
        }

        private string[] Columns(string provider)
        {
            return Run("PRAGMA table_info(" + Quote(provider) + ")").Select(r => (string)r[1]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string login = Item(pDataIN, 0) as string;
            pDataOUT = null;
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(Item(pDataIN, 1) as string))
            {
                pStError = "Usuario o clave no valido";
                return 1;
            }
            user = login;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray()).Select(r => (object)string.Join("\t", r)).ToArray();
                pStError = "";
                return 0;
            }
            catch (FaultException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Item(pDataIN, 0) as string;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN ?? new object[0]).ToArray();
            return pDataOUT.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Run("INSERT INTO SALIDAS (PROGRAMA, USUARIO, FECHA) VALUES (?, ?, ?)", pStCodProg, user, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(p => Scalar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", p) ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            Run("INSERT INTO RMT (EMPRESA, USUARIO, DATOS) VALUES (?, ?, ?)", company, user, string.Join("\t", pDataIN));
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM RMT WHERE EMPRESA IS ?", company));
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(r => r[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            var rows = Run(CommandText == "" ? "SELECT * FROM " + Quote(ProviderName) : CommandText,
                (Params ?? new object[0]).Where(p => p != null && !"".Equals(p)).ToArray());
            rows = Count == -1 ? rows : rows.Take(Count).ToList();
            RecsOut = rows.Count;
            return Packet(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            var refused = new List<object[]>();
            foreach (string[] line in Lines(Delta))
            {
                try
                {
                    Run("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", line.Select(f => "?")) + ")", line);
                }
                catch (FaultException)
                {
                    refused.Add(line);
                }
            }
            ErrorCount = refused.Count;
            return refused.Count == 0 ? null : Packet(refused);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return Packet(new[] { Columns(ProviderName) });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Packet(Run("SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote(Columns(ProviderName)[0]) + " = ?",
                Lines(Row)[0][0]));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Run(CommandText, Params == null ? new object[0] : new[] { Params });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            string sql = Item(Data, 0) as string;
            return string.IsNullOrEmpty(sql) ? Scalar("SELECT COUNT(*) FROM " + Quote(ProviderName))
                : Scalar(sql, Data.Skip(1).ToArray());
        }
    }
}
