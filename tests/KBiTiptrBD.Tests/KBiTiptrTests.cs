using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KBiTiptrBD;
using KBiTiptrServer;
using Xunit;

// The stand-in server keeps one database and one user for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives KBiTiptr as a COM client would, against the application server's stand-in opened in
/// this process on a free port: connect, log in, then the job.
/// </summary>
public class KBiTiptrTests : IDisposable
{
    readonly string port;
    ServiceHost host;
    readonly KBiTiptr client = new KBiTiptr();
    /// <summary>
    /// Passed as the OwnerData ref argument of the provider calls; no test reads it.
    /// </summary>
    object none;

    public KBiTiptrTests()
    {
        // Port 0 lets the OS pick a free port; the listener is stopped at once so the server can
        // bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        host = Server.Open(int.Parse(port), "ana", "clave");
        client.Set_Appserver("localhost", port);
        object data; string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
    }

    public void Dispose()
    {
        client.Dispose();
        host.Close();
    }

    object[] Sql(string sql)
    {
        object rows; string error;
        Assert.Equal(0, client.EjecutarSQL(new object[] { sql }, out rows, out error));
        return (object[])rows;
    }

    static string Text(object packet) { return Encoding.UTF8.GetString((byte[])packet); }

    static byte[] Packet(string rows) { return Encoding.UTF8.GetBytes(rows); }

    /// <summary>
    /// Runs the call with a one-second timeout while the stand-in server's database is held, so
    /// that the client times out and the server applies the call only afterwards.
    /// </summary>
    void TimesOutWhileTheServerWorks(Action call)
    {
        // The private com field is taken as the client's channel; its one-second OperationTimeout
        // stays in force for the rest of the calling test.
        var channel = (IContextChannel)typeof(KBiTiptr).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        channel.OperationTimeout = TimeSpan.FromSeconds(1);
        // Holding the lock on the server's static connection blocks its Run and Rows, so the call
        // cannot finish in time. Once the lock is released the server completes the call, and the
        // sleep gives it time to do so before the caller checks the database.
        lock (typeof(Server).GetField("db", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            Assert.Throws<COMException>(call);
        Thread.Sleep(200);
    }

    [Fact]
    public void ProgramLoginAnswersTheUserOrTheError()
    {
        object data; string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
        Assert.Equal(new object[] { "ana" }, data);
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "otra" }, out data, out error));
        Assert.Empty((object[])data);
        Assert.Equal("Wrong user or password", error);
    }

    [Fact]
    public void BuscarFechaServidorGivesTheServersTime()
    {
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void GenericAnswersWithTheCompanyOfAsignaEmpresa()
    {
        client.AsignaEmpresa(new object[] { "E01" });
        object data;
        Assert.Equal(2, client.Generic(new object[] { "a", 7 }, out data));
        Assert.Equal(new object[] { "E01", "a", 7 }, data);
    }

    [Fact]
    public void ActualizarSalidasRecordsTheProgramAndUser()
    {
        client.ActualizarSalidas("SAL1");
        Assert.Equal(new object[] { "ana" }, Sql("SELECT usuario FROM salidas WHERE codigo = 'SAL1'"));
    }

    [Fact]
    public void BuscarPathProgramaArregloFindsEachRoute()
    {
        Sql("INSERT INTO programas VALUES ('P1', 'C:\\prog\\p1.exe')");
        object paths;
        client.BuscarPathProgramaArreglo(new object[] { "P1", "P9" }, "", "A", "ana", out paths);
        Assert.Equal(new object[] { "C:\\prog\\p1.exe", "" }, paths);
    }

    [Fact]
    public void GenerarRMTAddsARowAndCountsThem()
    {
        // Other tests also insert into rmt, so the count is not known in advance; rows are never
        // deleted, so the second insert's rowid is first + 1.
        int first = client.GenerarRMT(new object[] { "r", 1 });
        Assert.Equal(first + 1, client.GenerarRMT(new object[] { "s", 2 }));
        Assert.Equal(new object[] { "s\t2" }, Sql("SELECT datos FROM rmt WHERE rowid = " + (first + 1)));
    }

    [Fact]
    public void EjecutarSQLGivesRowsOrTheDatabaseError()
    {
        // Each row comes back as one string with its columns joined by a tab: 1 + 2 gives "3\tx".
        Assert.Equal(new object[] { "3\tx", "4\ty" }, Sql("SELECT 1 + 2, 'x' UNION SELECT 4, 'y'"));
        object rows; string error;
        Assert.Equal(1, client.EjecutarSQL(new object[] { "SELEC 1" }, out rows, out error));
        Assert.Contains("syntax error", error);

        TimesOutWhileTheServerWorks(() => client.EjecutarSQL(new object[] { "INSERT INTO rmt VALUES ('tarde')" }, out rows, out error));
        // The insert whose call timed out was still applied, once.
        Assert.Equal(new object[] { "1" }, Sql("SELECT COUNT(*) FROM rmt WHERE datos = 'tarde'"));
    }

    [Fact]
    public void ProviderCallsReadAndWriteATable()
    {
        object parameters = null;
        client.AS_Execute("clientes", "CREATE TABLE clientes(id, nombre)", ref parameters, ref none);
        int errors;
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("clientes", Packet("1\tLuz\n2\tSol\n2\tMar\n"), -1, out errors, ref none));
        Assert.Equal(0, errors);
        TimesOutWhileTheServerWorks(() => client.AS_ApplyUpdates("clientes", Packet("3\tSal\n"), -1, out errors, ref none));
        Assert.Equal(new object[] { "1" }, Sql("SELECT COUNT(*) FROM clientes WHERE id = '3'"));

        int sent;
        parameters = DBNull.Value;
        // Count 2 keeps the first two of the three rows, and a null CommandText reads the whole
        // provider table.
        Assert.Equal("1\tLuz\n2\tSol\n", Text(client.AS_GetRecords("clientes", 2, out sent, 0, null, ref parameters, ref none)));
        Assert.Equal(2, sent);
        // DBNull sent as Params comes back as an empty string.
        Assert.Equal("", parameters);
        Assert.Equal("2\tMar\n", Text(client.AS_GetRecords("clientes", -1, out sent, 0, "SELECT * FROM clientes WHERE nombre = 'Mar'", ref parameters, ref none)));

        Assert.Equal("2\tSol\n2\tMar\n", Text(client.AS_RowRequest("clientes", "2", 0, ref none)));
        Assert.Equal("id,nombre", client.AS_GetParams("clientes", ref none));
        // Contains is used because the shared database also holds salidas, rmt and programas.
        Assert.Contains("clientes", ((string)client.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void AS_ApplyUpdatesCountsTheRowsThatFail()
    {
        int errors;
        // rmt has one column, so "uno" is inserted and the two-field line fails with SQLite's
        // column-count message.
        object result = client.AS_ApplyUpdates("rmt", Packet("uno\ndos\tde mas\n"), -1, out errors, ref none);
        Assert.Equal(1, errors);
        Assert.Contains("1 columns", (string)result);
    }

    [Fact]
    public void DBNullIsSentAsOneEmptyItem()
    {
        Assert.Equal("", client.AS_DataRequest("x", DBNull.Value));
        Assert.Equal("b", client.AS_DataRequest("x", new object[] { "b", "c" }));
        client.AsignaEmpresa(new object[] { "E02" });
        object data;
        Assert.Equal(1, client.Generic(DBNull.Value, out data));
        Assert.Equal(new object[] { "E02", "" }, data);
    }

    [Fact]
    public void AServiceFaultBecomesACOMExceptionWithItsText()
    {
        var other = new KBiTiptr();
        other.Set_Appserver("localhost", port);
        var e = Assert.Throws<COMException>(() => other.ActualizarSalidas("SAL2"));
        Assert.Equal("A login is needed before this call", e.Message);
        other.Dispose();
    }

    [Fact]
    public void AReconnectReplaysTheLogin()
    {
        host.Close();
        // The reopened host keeps the static database but has no sessions, so this call succeeds
        // only if the client logs in again with the saved user and password.
        host = Server.Open(int.Parse(port), "ana", "clave");
        int sent;
        object parameters = "";
        Assert.Equal("5\n", Text(client.AS_GetRecords("x", -1, out sent, 0, "SELECT 5", ref parameters, ref none)));

        host.Close();
        host = Server.Open(int.Parse(port), "ana", "nueva");
        // With the password changed, the replayed login fails and its error text is what the call
        // throws.
        var e = Assert.Throws<COMException>(() => client.AS_GetRecords("x", -1, out sent, 0, "SELECT 5", ref parameters, ref none));
        Assert.Equal("Wrong user or password", e.Message);
    }

    [Fact]
    public void DisposeClosesTheLink()
    {
        client.Dispose();
        Assert.Throws<COMException>(() => client.BuscarFechaServidor());
    }
}
