/*
 * Installs the Linux implementations of platform services, but only when the process runs on
 * Linux, during the type-creation stage of loading. CreateTypes first deletes any
 * Mono.Security.dll and Mono.Posix.dll copies that sit beside the executable, so the assemblies of
 * the installed distribution are loaded instead. It then calls TakeOver on each Linux provider to
 * register it as the active instance. The feature and app stages add nothing on this platform.
 */
using Ozeki;
using System.IO;

namespace Ozeki
{
    public class Loader_Linux : OzLoader
    {
        public override void CreateTypes(object context)
        {
            // The guard makes the method a no-op on any other OS, so no provider is replaced and
            // no file is deleted there.
            if (CommonOS.Os != OsType.Linux) return;

            removeMonoSecurityDll();
            removeMonoPosixdll();

            OzHttpSSLBindingManagerFactory__Linux.TakeOver();
            OzRandomProvider_Linux.TakeOver();
            ZenbeNexLinux.TakeOver();
            OzDevicedescriptionHelper_Linux.TakeOver();
            OzOSIconResourceProvider_Linux.TakeOver();
            OzWebRequestExecutorLinux.TakeOver();
            OzPortResourceManager_Linux.TakeOver();
        }

        public override void CreateFeatures(object context)
        {

        }

        public override void CreateApps(object context)
        {

        }

        private void removeMonoSecurityDll()
        {
            string exeDir = ZenbeNex.ExeDir;
            string monoSecurityDll = Path.Combine(exeDir, "Mono.Security.dll");
            if (File.Exists(monoSecurityDll))
            {
                {
                    OzLogger.Log(OzFeatureExtensionsPlatform.Instance.LogSource, LogLevel.Debug, "Removing " + monoSecurityDll + ". Using mono security from installed distribution instead.");
                    ZenbeNex.DeleteFile(monoSecurityDll);
                }
            }
        }

        private void removeMonoPosixdll()
        {
            string exeDir = ZenbeNex.ExeDir;
            string monoPosixDll = Path.Combine(exeDir, "Mono.Posix.dll");
            if (File.Exists(monoPosixDll))
            {
                {
                    OzLogger.Log(OzFeatureExtensionsPlatform.Instance.LogSource, LogLevel.Debug, "Removing " + monoPosixDll + ". Using mono posix from installed distribution instead.");
                    ZenbeNex.DeleteFile(monoPosixDll);
                }
            }
        }
    }
}
