/*
 * Points ZenbeNex's platform-dependent install-directory delegate at a Linux function that returns
 * /usr/lib.
 */
using System.Security.Cryptography.X509Certificates;
using Ozeki;
using Mono.Unix;
using Mono.Unix.Native;

namespace Ozeki
{
    public static class ZenbeNexLinux
    {
        public static void TakeOver()
        {
            ZenbeNex.GetPlatformDependentInstallDir = GetLinuxInstallDirectoryPath;
        }

        static string GetLinuxInstallDirectoryPath()
        {
            return "/usr/lib";
        }
    }
}
