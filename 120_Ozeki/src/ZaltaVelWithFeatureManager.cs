using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// Kernel built from program features. Start runs Initalization, which a product kernel
    /// overrides to register its own features before calling this base. The base starts the log,
    /// then runs every
    /// OzLoader subclass found in the loaded assemblies through its three stages, each stage on
    /// all loaders before the next: CreateTypes, CreateFeatures, CreateApps. Last it initializes
    /// and starts the registered features.
    /// </summary>
    public class ZaltaVelWithFeatureManager : ZaltaVel
    {
        private List<OzLoader> _loaders;

        public virtual void Initalization()
        {
            // The log is started first (with the background jobs it runs on), so the loaders'
            // stages and every feature after them are logged.
            OzFeatureLogging.Instance.Initialize();

            _loaders = CreateLoaders();

            RunLoaderStage("CreateTypes", l => l.CreateTypes(this));
            RunLoaderStage("CreateFeatures", l => l.CreateFeatures(this));
            RunLoaderStage("CreateApps", l => l.CreateApps(this));

            OzFeatureManager.Instance.InitializeFeatures();

            // The web GUI's site map, before the features start serving: the fixed main menu,
            // then the pages every feature registers.
            if (OzWebserverGui.Instance.Gui is OzProductGUI gui)
            {
                gui.AddSitemap_MainMenuItems();
                gui.AddSitemap_RegisteredItems();
            }
        }

        protected override void Start()
        {
            Initalization();
            OzFeatureManager.Instance.StartFeatures();
            Start2();
            OzFeatureManager.Instance.StartCompletedFeatures();
        }

        protected override void Stop()
        {
            Stop2();
            OzFeatureManager.Instance.StopFeatures();
        }

        /// <summary>
        /// Product kernels add their own start-up work here; it runs once the features are started.
        /// </summary>
        protected virtual void Start2()
        {
        }

        protected virtual void Stop2()
        {
        }

        /// <summary>
        /// One instance of each concrete OzLoader subclass, ordered by full type name so the stages
        /// run in the same order on every start. A loader that cannot be created is logged and left
        /// out.
        /// </summary>
        protected virtual List<OzLoader> CreateLoaders()
        {
            var loaders = new List<OzLoader>();
            var types = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                Type[] assemblyTypes;
                try
                {
                    assemblyTypes = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    assemblyTypes = ex.Types.Where(t => t != null).ToArray();
                }
                types.AddRange(assemblyTypes.Where(t => t.IsClass && !t.IsAbstract && typeof(OzLoader).IsAssignableFrom(t) && t != typeof(OzLoader)));
            }

            foreach (Type type in types.OrderBy(t => t.FullName, StringComparer.Ordinal))
            {
                try
                {
                    loaders.Add((OzLoader)Activator.CreateInstance(type));
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(LogSourceKernel, ex, "Cannot create loader " + type.FullName);
                }
            }

            OzLogger.Log(LogSourceKernel, LogLevel.Info, "Loaders found: " + loaders.Count + " (" + string.Join(", ", loaders.Select(l => l.GetType().Name)) + ")");
            return loaders;
        }

        /// <summary>
        /// A loader that throws is logged and the stage goes on with the next one.
        /// </summary>
        private void RunLoaderStage(string stage, Action<OzLoader> action)
        {
            OzLogger.Log(LogSourceKernel, LogLevel.Info, "Loader stage " + stage + " started.");
            foreach (OzLoader loader in _loaders)
            {
                try
                {
                    action(loader);
                    OzLogger.Log(LogSourceKernel, LogLevel.Debug, stage + ": " + loader.GetType().Name);
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(LogSourceKernel, ex, stage + " failed in " + loader.GetType().Name);
                }
            }
            OzLogger.Log(LogSourceKernel, LogLevel.Info, "Loader stage " + stage + " completed.");
        }
    }
}
