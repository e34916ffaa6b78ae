/*
 * Registers a Linux boot loader as the shared BootLoader instance through TakeOver.
 */
using Mono.Unix.Native;
using System.Net.Sockets;

namespace Ozeki
{
    public class OzBootLoader_Linux : BootLoader
    {
        public static void TakeOver()
        {
            BootLoader.SetInstace(new OzBootLoader_Linux());
        }
    }
}
