// Stand-in for the licence server, which can't be had here. It refuses every licence.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace LicenceServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = ConfigurationManager.AppSettings["Prefix"];
            string updateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["UpdateFile"]);

            Console.WriteLine("Licence server stand-in: it refuses every licence (each licence check is answered Expired).");
            using (Server server = new Server(prefix, updateFile))
            {
                server.Start();
                Console.WriteLine("Listening on {0}, update data in {1}; Ctrl+C stops it.", prefix, updateFile);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
