/*
 * Reads the flags into an EggOperatorServer and blocks forever; without --callback it prints usage
 * and returns 2.
 */
using System;
using System.Threading;

namespace EggOperator
{
    /// <summary>
    /// EggOperator.exe --listen http://127.0.0.1:9500/api/ --callback http://127.0.0.1:9501/EggCallback/
    ///                 --account acme --key secret [--echo]
    /// Runs until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string listen = "http://127.0.0.1:9500/api/", callback = null, account = "", key = "";
            bool echo = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--listen": listen = args[++i]; break;
                    case "--callback": callback = args[++i]; break;
                    case "--account": account = args[++i]; break;
                    case "--key": key = args[++i]; break;
                    case "--echo": echo = true; break;
                }
            }
            if (callback == null)
            {
                Console.WriteLine("usage: EggOperator.exe --listen <prefix> --callback <url> --account <a> --key <k> [--echo]");
                return 2;
            }
            using (EggOperatorServer server = new EggOperatorServer(listen, callback, account, key) { Echo = echo })
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
