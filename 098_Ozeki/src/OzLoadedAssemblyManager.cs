/*
 * Singleton item manager, created lazily, whose constructor scans the assemblies loaded in the
 * current application domain. It adds one OzLoadedAssembly for each assembly whose simple name
 * matches the filter. The list is built once, so assemblies loaded after the first use of Instance
 * are not added.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzLoadedAssemblyManager : OzItemManager<OzLoadedAssembly>
    {
        private static readonly object _sync = new Object();

        private static OzLoadedAssemblyManager _instance;

        private void loadLoadedAssemblies()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            // Lists only assemblies whose simple name starts with Ozeki or OzApp. The match is
            // case-sensitive.
            Regex rx = new Regex("^(Ozeki|FenreRa).*$");

            foreach (Assembly assembly in assemblies)
            {
                string name = assembly.GetName().Name;

                // The pattern is anchored only at the start, so any name beginning with either
                // alternative matches, e.g. "OzekiX".
                if (rx.Match(name).Success == true)
                {
                    string location = assembly.Location;
                    Version version = new Version(FileVersionInfo.GetVersionInfo(location).FileVersion);

                    OzLoadedAssembly item = new OzLoadedAssembly(name, version.ToString(3), location);

                    Add(item);
                }
            }            
        }

        public static OzLoadedAssemblyManager Instance
        {
            get
            {
                // The check outside the lock skips locking once the instance exists. The second
                // check inside the lock stops two threads from both creating one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzLoadedAssemblyManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzLoadedAssemblyManager()
        {
            // Runs inside the Instance lock, so the scan happens only once.
            loadLoadedAssemblies();

            return;
        }
    }
}
