// Stand-in for the application server, which can't be had here: it hosts the library's own
// IKBiTiptrWCF over net.tcp on an SQLite database held in memory, so that KBiTiptr's jobs run.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KBiTiptrBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBiTiptrServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Server : IKBiTiptrWCF
    {
        static SqliteConnection db;
        static string validUser, validPassword;
        string user, company;

        static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/KBiTiptrWCF; Enter stops");
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Open(int port, string user, string password)
        {
            validUser = user;
            validPassword = password;
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Run("CREATE TABLE salidas(codigo, usuario, fecha); CREATE TABLE rmt(datos); CREATE TABLE programas(codigo, ruta)");
            }
            var host = new ServiceHost(typeof(Server));
            host.AddServiceEndpoint(typeof(IKBiTiptrWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KBiTiptrWCF");
            host.Open();
            return host;
        }

        static SqliteCommand Command(string sql, object[] values)
        {
            var cmd = new SqliteCommand(sql, db);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        static void Run(string sql, params object[] values)
        {
            lock (db) using (var cmd = Command(sql, values)) cmd.ExecuteNonQuery();
        }

        static List<object[]> Rows(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            lock (db)
                using (var cmd = Command(sql, values))
                using (IDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            return rows;
        }

        static string Quoted(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

        static string Table(string name) { return "SELECT * FROM " + Quoted(name); }

        static byte[] Packet(IEnumerable<object[]> rows)
        {
            return Encoding.UTF8.GetBytes(string.Concat(rows.Select(r => string.Join("\t", r) + "\n")));
        }

        void NeedLogin()
        {
            if (user == null) throw new FaultException("A login is needed before this call");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length == 2 && Equals(pDataIN[0], validUser) && Equals(pDataIN[1], validPassword))
            {
                user = validUser;
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Wrong user or password";
            return 1;
        }

        public DateTime BuscarFechaServidor() { return DateTime.Now; }

        public void AsignaEmpresa(object[] pDataIN) { NeedLogin(); company = Convert.ToString(pDataIN[0]); }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            NeedLogin();
            pDataOUT = new object[] { company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            NeedLogin();
            try
            {
                pDataOUT = Rows((string)pDataIN[0]).Select(r => (object)string.Join("\t", r)).ToArray();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            NeedLogin();
            Run("INSERT INTO salidas VALUES (@p0, @p1, @p2)", pStCodProg, user, DateTime.Now);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            NeedLogin();
            Run("INSERT INTO rmt VALUES (@p0)", string.Join("\t", pDataIN));
            return Convert.ToInt32(Rows("SELECT COUNT(*) FROM rmt")[0][0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            NeedLogin();
            pDataOUT = pArrPrograma.Select(code => Rows("SELECT ruta FROM programas WHERE codigo = @p0", code)
                .Select(r => r[0]).DefaultIfEmpty("").First()).ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            NeedLogin();
            var rows = Rows(CommandText == "" ? Table(ProviderName) : CommandText);
            if (Count != -1) rows = rows.Take(Count).ToList();
            RecsOut = rows.Count;
            return Packet(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            NeedLogin();
            string firstError = null;
            ErrorCount = 0;
            foreach (string line in Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                object[] fields = line.Split('\t');
                string sql = "INSERT INTO " + Quoted(ProviderName) + " VALUES ("
                    + string.Join(", ", fields.Select((f, i) => "@p" + i)) + ")";
                try { Run(sql, fields); }
                catch (SqliteException e)
                {
                    ErrorCount++;
                    if (firstError == null) firstError = e.Message;
                }
            }
            return firstError;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            NeedLogin();
            Run(CommandText);
        }

        public object AS_GetProviderNames()
        {
            NeedLogin();
            return string.Join(",", Rows("SELECT name FROM sqlite_master WHERE type = @p0 ORDER BY name", "table").Select(r => r[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            NeedLogin();
            lock (db)
                using (var cmd = Command(Table(ProviderName), new object[0]))
                using (IDataReader reader = cmd.ExecuteReader())
                    return string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            NeedLogin();
            return Packet(Rows(Table(ProviderName)).Where(r => Equals(Convert.ToString(r[0]), Convert.ToString(Row))));
        }

        public object AS_DataRequest(string ProviderName, object[] Data) { NeedLogin(); return Data[0]; }
    }
}
