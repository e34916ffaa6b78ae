/*
 * Boots the program: takes over Windows initialization, sets the application profile and resource
 * cache space, writes default web server ports to the configuration, then starts.
 */
using System.Resources;

namespace Ozeki
{
    public class Program
    {
        

        private static void Main(string[] args)

        {
            OzProgramInitializer_Windows.TakeOver();
            OzProgram.ApplicationProfile = new OzAppProfile10();
            OzEmbeddedResourceManager.CacheSpace = OzCacheSpace.Application;

            configure();
            OzProgram.Start(args);
        }

        private static void Stop()
        {
            BootLoader.Stop("");
        }

        private static void configure()
        {
            OzConf_WebServer conf_ws = OzConfigManager.Instance.Select<OzConf_WebServer>("Webserver config", out bool found);
            // Returns early only when the item was not found and its port is already nonzero, so a
            // found item always gets ports 7443 and 7080.
            if (!found && conf_ws.Port!=0) return;

            conf_ws.Port = 7443;
            conf_ws.HttpPort = 7080;
            OzConfigManager.Instance.UpdateItem(conf_ws);
        }
    }
}
