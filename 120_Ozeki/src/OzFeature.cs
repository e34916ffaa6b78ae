/*
 * Base class for program features with a guarded lifecycle: Initialize, AddSitemapNodes and
 * StartCompleted each run once, and Start, Suspend, Resume and Stop move IsRunning among Stopped,
 * Running and Suspended. Initialize, AddSitemapNodes, Start and StartCompleted first run the same
 * step on the feature's dependencies, which come lazily from DoGetDependencies plus AddDependency
 * calls; Start and StartCompleted visit them in ascending DependencyOrder. Subclasses supply the
 * work through the protected Do hooks, which do nothing by default. Exceptions from every hook
 * except DoAddSitemapNodes are logged rather than thrown, and slow hooks are logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Gui;
using Ozeki.Libs.Ozeki;
using Ozeki.Libs.Ozeki.WebUtils.Assistant;
using Ozeki.Security;

namespace Ozeki
{
    [OzA_NiceTypeName("Program feature")]
    [DataContract(Name = "OzFeature", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Program features provide a set of functionality you can use in your application.", DisplayStyle = OzFormStyle.FullForm, ButtonType = OzButtonSet.Ok)]
    public class OzFeature : OzManagedItemWithName
    {

        public const bool LogLoadingMessages = true;

        /// <summary>
        /// A new feature is Stopped, and its log source is named after the feature at once.
        /// </summary>
        public OzFeature()
        {
            setupLogSource();
            IsRunning = RunState.Stopped;                        
        }

        /// <summary>
        /// Read-only here: the name comes from EntityDescription.NiceTypeName, and ToString and the
        /// log source name use it too.
        /// </summary>
        [OzA_ComboOption(ExtraInfo = true)]
        [DataMember]
        [OzA_List("Feature name", Order = 1)]
        [OzA_Form("Feature name", Label = "Feature name", GroupBox = "Identification", TabPage = "General", Order = 2, Type = typeof(OzGPC_TextBox))]
        public override string Name
        {
            get
            {
                return EntityDescription.NiceTypeName;
            }
        }

        #region *** Dependency handling ***

        /// <summary>
        /// Null until the first GetDependencies call; after that the same list instance is returned
        /// and extended by AddDependency.
        /// </summary>
        private List<OzFeature> _dependencies;

        /// <summary>
        /// Builds the list once from DoGetDependencies; if that throws, the error is logged and an
        /// empty list is cached, so the hook is not called again.
        /// </summary>
        public List<OzFeature> GetDependencies()
        {
            if (_dependencies != null)
            {
                return _dependencies;
            }

            try
            {
                _dependencies = new List<OzFeature>(DoGetDependencies());
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error while loading dependencies " + this.ToString() + ". " + ex.Message);
                _dependencies = new List<OzFeature>();
            }
            return _dependencies;
        }

        /// <summary>
        /// A feature already in the list (by Contains) is ignored, so repeated adds leave one
        /// entry.
        /// </summary>
        public void AddDependency(OzFeature dep)
        {
            var list = GetDependencies();
            if (list.Contains(dep))
            {
                return;
            }
            list.Add(dep);
        }

        public void AddDependency(OzFeature[] dep)
        {
            foreach (var feature in dep)
            {
                AddDependency(feature);
            }
        }

        #endregion

        #region *** Initialize  ***

        private bool _initialized = false;
        /// <summary>
        /// Serializes the bodies of Initialize, AddSitemapNodes, Start, Stop, Suspend and Resume on
        /// one feature.
        /// </summary>
        private readonly object _sync = new object();

        public bool Initialized
        {
            get
            {
                return _initialized;
            }
        }

        /// <summary>
        /// The flag is set before any work, so a failed initialization is not retried and a
        /// dependency cycle ends: if A depends on B and B on A, A.Initialize marks A, calls
        /// B.Initialize, and B's call back into A returns at the first check. Order: dependencies,
        /// then DoRegisterTypes, then DoInitialize.
        /// </summary>
        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            lock (_sync)
            {
                if (_initialized)
                {
                    return;
                }
                _initialized = true;

                // Repeats the constructor's setup; it changes nothing once the log source no
                // longer has the default name.
                setupLogSource();

                InitDependencies();

                try
                {
                    var before = OzDateTime.Now;
                    DoRegisterTypes();
                    DoInitialize();

                    // Warns when registration and initialization together take more than 3
                    // seconds.
                    if (before.AddSeconds(3) < OzDateTime.Now)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Warn, "Feature initialization too slow. " + Name + ". " + (OzDateTime.Now - before).TotalSeconds + " sec.");
                    }
                }
                catch (Exception ex)
                {
                    var msg = "Error while initializing feature " + Name + ". " + ex.Message;
                    OzLogger.Log(LogSource, LogLevel.Error, msg);
                    OzLoggerAdvanced.LogException(LogSource, ex, msg);
                }

            }
        }

        /// <summary>
        /// Initialize also calls this; each dependency's own flag makes a repeated call return
        /// early.
        /// </summary>
        public void InitDependencies()
        {
            foreach (var dep in GetDependencies())
            {
                dep.Initialize();
            }
        }

        #endregion

        #region *** Adding Sitemap Nodes ***

        private bool _added = false;

        /// <summary>
        /// Same once-only pattern as Initialize: the flag is set first, dependencies add their
        /// nodes before this feature's DoAddSitemapNodes, and an exception from that hook is not
        /// caught here.
        /// </summary>
        public void AddSitemapNodes()
        {

            if (_added)
            {
                return;
            }

            lock (_sync)
            {
                if (_added)
                {
                    return;
                }
                _added = true;

                AddSitemapNodesOfDependencies();
                DoAddSitemapNodes();
            }

        }

        private void AddSitemapNodesOfDependencies()
        {
            foreach (var dep in GetDependencies())
            {
                dep.AddSitemapNodes();
            }
        }


        #endregion

        #region *** Helpers ***

        /// <summary>
        /// Gives every type derived from t, in all assemblies, the details page of t and the name of
        /// its ID parameter. Does nothing
        /// while there is no web GUI.
        /// </summary>
        protected static void RedirectDetailsPagesOfChildTypes(Type t)
        {

            if (OzWebserverGui.Instance.Gui == null)
            {
                return;
            }

            var detailpage = OzEntityDescription.Create(t).DetailsPageName;
            var idname = OzEntityDescription.Create(t).IDName;
            var types = OzReflection.FindDerivedTypesInAllAssemblies(t, false);

            foreach (var type in types)
            {
                OzEntityDescription.Create(type).DetailsPageName = detailpage;
                // The page reads the item's ID under t's name (a connection's: ConnectionID).
                OzEntityDescription.Create(type).IDName = idname;
            }
        }

        #endregion

        #region *** Suspending and Resuming ***

        /// <summary>
        /// Only a Running feature is suspended; Stopped and Suspended return early. The state
        /// changes before DoSuspend, so it stays Suspended even if the hook throws.
        /// </summary>
        public void Suspend()
        {
            if (IsRunning == RunState.Suspended || IsRunning == RunState.Stopped)
            {
                return;
            }

            lock (_sync)
            {
                if (IsRunning == RunState.Suspended || IsRunning == RunState.Stopped)
                {
                    return;
                }

                IsRunning = RunState.Suspended;

                try
                {
                    DoSuspend();
                }
                catch (Exception ex)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, "Error while suspending feature " + Name + ". " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Only Suspended moves to Running; the state is set before DoResume, whose errors are only
        /// logged.
        /// </summary>
        public void Resume()
        {
            if (IsRunning != RunState.Suspended)
            {
                return;
            }

            lock (_sync)
            {
                if (IsRunning != RunState.Suspended)
                {
                    return;
                }

                IsRunning = RunState.Running;

                try
                {
                    DoResume();
                }
                catch (Exception ex)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, "Error while resuming feature " + Name + ". " + ex.Message);
                }
            }
        }

        #endregion

        #region *** Logging support ***

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Each read renames the source if it still has the default name, so logging at any time
        /// gets a source named after the feature.
        /// </summary>
        public OzLogSource LogSource
        {
            get
            {
                setupLogSource();
                return M.LogSource;
            }
        }

        /// <summary>
        /// Replaces M.LogSource with one named after the feature while its name is still "Managed
        /// item"; after that it does nothing.
        /// </summary>
        private void setupLogSource()
        {
            if ("Managed item" == M.LogSource.Name)
            {
                M.LogSource = OzLogSource.Create(Name);
            }
        }

        /// <summary>
        /// For subclasses: messages from LogSource go to a file named by CreateLogFileName and are
        /// excluded from the system log.
        /// </summary>
        protected void InitLogFile()
        {
            var cfg = new OzLogConsumerFileConfig(CreateLogFileName());
            LogConsumer = new OzLogConsumerFile(cfg);
            OzSystemLogger.RegisterLogConsumer(LogSource, LogConsumer);
            OzSystemLogger.ExcludeFromSyslog(LogSource);
        }

        #endregion

        private OzLogConsumerFile LogConsumer;

        /// <summary>
        /// A relative path: CyneTraStrings.ToFileName of the nice type name plus ".txt", inside a
        /// Features folder joined with the platform's separator.
        /// </summary>
        protected virtual string CreateLogFileName()
        {
            string fn = CyneTraStrings.ToFileName(EntityDescription.NiceTypeName);

            return System.IO.Path.Combine("Features", fn + ".txt");
        }


        /// <summary>
        /// Values of IsRunning; Stopped is the initial state.
        /// </summary>
        public enum RunState : byte
        {
            Stopped = 0,
            Running = 1,
            Suspended = 2
        }

        public RunState IsRunning { get; private set; }

        /// <summary>
        /// From Suspended, Start only resumes: Resume sets Running and runs DoResume, so the check
        /// under the lock returns and DoStart is skipped. From Stopped, the state becomes Running
        /// before dependencies start, which ends dependency cycles as in Initialize, then DoStart
        /// runs.
        /// </summary>
        public void Start()
        {
            if (IsRunning == RunState.Running)
            {
                return;
            }

            if (IsRunning == RunState.Suspended)
            {
                Resume();
            }

            lock (_sync)
            {
                if (IsRunning == RunState.Running)
                {
                    return;
                }

                IsRunning = RunState.Running;

                if (ProgramInit.Instance != null)
                {
                    ProgramInit.Instance.WriteEventLog("StartDependencies");
                }
                StartDependencies();
                if (ProgramInit.Instance != null)
                {
                    ProgramInit.Instance.WriteEventLog("StartDependencies finsihed.");
                }

                try
                {
                    int start = Environment.TickCount;
                    DoStart();

                    // Whole seconds by integer division: 3999 ms gives 3, so the warning needs at
                    // least 4000 ms.
                    int elapsedSeconds = (Environment.TickCount - start) / 1000;
                    if (elapsedSeconds > 3)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Warn, "Feature startup too slow. " + Name + ". " + elapsedSeconds + " sec.");
                    }
                }
                catch (Exception ex)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, "Error while starting feature " + Name + ". " + ex.Message);
                }
            }
        }

        private void StartDependencies()
        {
            // OrderBy is stable, so lower DependencyOrder starts first and equal values keep list
            // order.
            var deps = GetDependencies().OrderBy(x => x.DependencyOrder).ToList();
            foreach (var dependency in deps)
            {
                dependency.Start();
            }
        }

        private bool startCompleted = false;

        /// <summary>
        /// Runs once per feature: dependencies in DependencyOrder first, then DoStartCompleted,
        /// with the same 3-second warning as Initialize.
        /// </summary>
        public void StartCompleted()
        {
            if (startCompleted)
            {
                return;
            }
            // Set before the work, so a dependency cycle or a failed DoStartCompleted does not
            // repeat.
            startCompleted = true;

            StartCompletedDependencies();

            try
            {
                var before = OzDateTime.Now;
                DoStartCompleted();

                if (before.AddSeconds(3) < OzDateTime.Now)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Warn, "Feature startup completed too slow. " + Name + ". " + (OzDateTime.Now - before).TotalSeconds + " sec.");
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Error while start copmleting feature " + Name + ". " + ex.Message);
            }
        }

        private void StartCompletedDependencies()
        {
            var deps = GetDependencies().OrderBy(x => x.DependencyOrder).ToList();
            foreach (var dependency in deps)
            {
                dependency.StartCompleted();
            }
        }

        /// <summary>
        /// A suspended feature is resumed first, so DoResume runs before DoStop; the state becomes
        /// Stopped before DoStop, whose errors are only logged.
        /// </summary>
        public void Stop()
        {
            if (IsRunning == RunState.Stopped)
            {
                return;
            }

            if (IsRunning == RunState.Suspended)
            {
                Resume();
            }

            lock (_sync)
            {
                if (IsRunning == RunState.Stopped)
                {
                    return;
                }

                IsRunning = RunState.Stopped;

                try
                {
                    int start = Environment.TickCount;
                    DoStop();
                    int elapsedSeconds = (Environment.TickCount - start) / 1000;

                    if (elapsedSeconds > 3)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Warn, "Feature shutdown too slow. " + Name + ". " + elapsedSeconds + " sec.");
                    }
                }
                catch (Exception ex)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, "Error while stopping feature " + Name + ". " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Sort key for starting dependencies; smaller values start earlier, and the default is 0.
        /// </summary>
        public int DependencyOrder;

        #region *** Virtual methods ***

        /// <summary>
        /// Called once per instance, by the first GetDependencies; the default gives no
        /// dependencies.
        /// </summary>
        protected virtual OzFeature[] DoGetDependencies()
        {
            return new OzFeature[0];
        }

        protected virtual void DoRegisterTypes()
        {
        }

        protected virtual void DoInitialize()
        {
        }

        protected virtual void DoAddSitemapNodes()
        {
        }

        protected virtual void DoStart()
        {
        }

        protected virtual void DoStartCompleted()
        {
        }

        protected virtual void DoStop()
        {
        }

        protected virtual void DoSuspend()
        {
        }

        protected virtual void DoResume()
        {
        }

        #endregion

    }
}
