// Stand-in for the application server: hosts the IKSoIdconWCF contract over net.tcp on an SQLite
// database. Arguments: port, database file.
using System;
using System.ServiceModel;
using System.Threading;
using KSoIdconBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        /// <summary>
        /// Creates the tables when missing and listens at the address that ServiceWrapper builds
        /// for host 127.0.0.1 and the given port. Close the returned host to stop.
        /// </summary>
        public static ServiceHost Start(int port, string database)
        {
            // Mono's ServiceHost leaves a transaction scope on the thread that opens it, and
            // Mono.Data.Sqlite would then write inside it, so all of this runs on a thread of its own.
            ServiceHost host = null;
            var thread = new Thread(() =>
            {
                KSoIdconService.Database = database;
                KSoIdconService.Run("CREATE TABLE IF NOT EXISTS SALIDAS (PROGRAMA, USUARIO, FECHA)");
                KSoIdconService.Run("CREATE TABLE IF NOT EXISTS RMT (EMPRESA, USUARIO, DATOS)");
                KSoIdconService.Run("CREATE TABLE IF NOT EXISTS PROGRAMAS (CODIGO, RUTA)");
                host = new ServiceHost(typeof(KSoIdconService));
                host.AddServiceEndpoint(typeof(IKSoIdconWCF), new NetTcpBinding(SecurityMode.None),
                    "net.tcp://127.0.0.1:" + port + "/" + typeof(IKSoIdconWCF).Name);
                host.Open();
            });
            thread.Start();
            thread.Join();
            return host;
        }

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Application server stand-in listening on 127.0.0.1:" + args[0] + ", database " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
