using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// A feature that loads extension assemblies: the files beside the program that match the
    /// subclass's file name patterns. With LoadLimited only the names in AllowedExtensions (file
    /// names without ".dll") are loaded. An assembly already loaded is not loaded again, and one
    /// that fails to load is logged and skipped.
    /// </summary>
    public abstract class OzFeatureExtensions : OzFeature
    {
        public static OzExtensionLoadMode ExtensionLoadMode = OzExtensionLoadMode.LoadAll;

        public static List<string> AllowedExtensions = new List<string>();

        public List<Assembly> LoadedAssemblies { get; } = new List<Assembly>();

        protected abstract List<string> FileNameMatch();

        /// <summary>
        /// The version of the extension (assembly) that holds the type, e.g. 1.2.3.0.
        /// </summary>
        public static Version GetVersion(Type type)
        {
            return type?.Assembly.GetName().Version ?? new Version(0, 0, 0, 0);
        }

        protected override void DoInitialize()
        {
            string dir = AppContext.BaseDirectory;
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .Select(a => a.GetName().Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (string pattern in FileNameMatch())
            {
                foreach (string file in Directory.GetFiles(dir, pattern, SearchOption.TopDirectoryOnly))
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (loaded.Contains(name)) continue;
                    if (ExtensionLoadMode == OzExtensionLoadMode.LoadLimited && !AllowedExtensions.Contains(name)) continue;

                    try
                    {
                        LoadedAssemblies.Add(Assembly.LoadFrom(file));
                        loaded.Add(name);
                        OzLogger.Log(LogSource, LogLevel.Info, "Extension loaded: " + file);
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(LogSource, LogLevel.Error, "Cannot load extension " + file + ". " + ex.Message);
                    }
                }
            }
        }
    }
}
