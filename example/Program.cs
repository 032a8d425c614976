using System;
using KBiTiptrBD;

namespace Example
{
    /// <summary>
    /// Does the COM host's part: creates KBiTiptr, connects, logs in, asks the server's date and
    /// runs one SQL statement. Usage: Example.exe HOST PORT USER PASSWORD "SQL"
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var client = new KBiTiptr();
            client.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            if (client.ProgramLogin(new object[] { args[2], args[3] }, out data, out error) == 1)
            {
                Console.WriteLine(error);
                client.Dispose();
                return 1;
            }
            Console.WriteLine(client.BuscarFechaServidor());
            if (client.EjecutarSQL(new object[] { args[4] }, out data, out error) == 1)
                Console.WriteLine(error);
            else
                foreach (object row in (object[])data)
                    Console.WriteLine(row);
            client.Dispose();
            return 0;
        }
    }
}
