/*
 * Reads --port and --product, adds that one product to a StoreServerStandIn, then sleeps forever.
 */
using System;
using System.Threading;

namespace StoreServer
{
    /// <summary>
    /// StoreServer [--port 9600] [--product Name Version Title]: serves one product (by default
    /// "Demo" 1.0.0) until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 9600;
            string name = "Demo", version = "1.0.0", title = "Demo product";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--product") { name = args[++i]; version = args[++i]; title = args[++i]; }
            }
            using var server = new StoreServerStandIn(port);
            server.AddProduct(name, version, title, "A product of the store stand-in.");
            Console.WriteLine("Store stand-in at " + server.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
