using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Message Reporting
    /// </summary>
    [OzA_NiceTypeName("Message Reporting")]
	public class OzFeatureReporting : OzFeature
	{
		/// <summary>
		/// Lazily creates the single feature object; the first caller creates it, and later callers
		/// get the same instance.
		/// </summary>
		public static OzFeatureReporting Instance
		{
			get
			{
                //thread-safe singleton
                //https://csharpindepth.com/articles/Singleton
                if (_instance != null)
                {
                    // Fast path: once the instance exists, no lock is taken.
                    return _instance;
                }

                lock (_sync)
                {
                    // Checked again under the lock, because another thread may have created the
                    // instance between the first check and taking the lock.
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzFeatureReporting();
                    return _instance;
                }
            }
		}

        // When the feature is initialized.
		protected override void DoInitialize()
		{
		}

        /// <summary>
        /// Returns true with the first database reporter the manager holds, or false with db left
        /// null. When several exist, which one comes first depends on the manager's query order.
        /// </summary>
        public static bool IsDatabaseReportingConfigured(out OzMessageReporter_Database db)
        {
            db = null;

            // Returns false when the manager has not been created yet, so that calling this does
            // not create the manager as a side effect.
            if (!OzMessageReporterManager.IsInstanceCreated()) return false;

            // Order by is not supported by the manager at the moment
            var result = OzMessageReporterManager.Instance.Select().Where(x => x is OzMessageReporter_Database).Query();

            if (result.Count == 0) return false;

            // The filter accepts only OzMessageReporter_Database items, so this cast does not
            // yield null.
            db = result[0] as OzMessageReporter_Database;

            return true;
        }
        // When the feature is registering types.
		protected override void DoRegisterTypes()
		{
			// Global page configuration // Manages subsequent configurations details pages.
			OzEntityDescription<OzMessageReporter>.Get.TypeSelector = typeof( OzGPC_TypeSelector_MessageReporter );
            // A reporter's links name it by "id"; its manager is not named (it is the only one).
            OzEntityDescription.Create(typeof(OzMessageReporterManager)).IDName = null;

            // Each registered type becomes a choice in the reporter type selector set just above.
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType( typeof( OzMessageReporter_MySQL ) );
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType( typeof( OzMessageReporter_Oracle ) );
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType( typeof( OzMessageReporter_PostgreSQL ) );
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType( typeof( OzMessageReporter_ODBC ) );
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType(typeof(OzMessageReporter_Text));
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType(typeof(OzMessageReporter_Text_CSV));

            // Runs after the types are registered, so that stored reporters of these types can be
            // loaded when the manager is first touched.
            RegisterReporters();
        }

        static readonly object _sync = new object();
        private OzFeatureReporting()
        {
        }
        private static OzFeatureReporting _instance;

        /// <summary>
        /// Called when initializing reporting class
        /// </summary>
        private void RegisterReporters()
        {
            // Reporters that already exist are hooked to the delivery engine here; the events
            // subscribed below cover only later additions and deletions.
            foreach( OzMessageReporter r in OzMessageReporterManager.Instance.Select().Query() )
            {
                OzMessageDeliveryEngineMonitor.Instance.RegisterWatcher( r );
            }

            // Subscribed after the loop, so an item added from here on is registered through the
            // event and not twice by the loop.
            OzMessageReporterManager.Instance.OnItemAdded += Instance_OnItemAdded;
            OzMessageReporterManager.Instance.OnItemDeleted += Instance_OnItemDeleted;
        }

        /// <summary>
        /// Reporter connection is added
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Instance_OnItemAdded(object sender, OzEventArgs<OzMessageReporter> e)
        {
            OzMessageReporter reg = e.Item;
            OzMessageDeliveryEngineMonitor.Instance.RegisterWatcher( reg );
        }

        /// <summary>
        /// Reporter connection item is deleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Instance_OnItemDeleted(object sender, OzEventArgs<OzMessageReporter> e)
        {
            // Unregistering keeps a deleted reporter from receiving engine callbacks.
            OzMessageDeliveryEngineMonitor.Instance.UnregisterWatcher(e.Item);
        }

        /// <summary>
        /// set dependencies for this feature
        /// </summary>
        /// <returns></returns>
        protected override OzFeature[] DoGetDependencies()
        {
            // These features are declared as dependencies of reporting.
            return new OzFeature[]
            {
                OzFeatureBackground.Instance,
                OzFeatureCommunication.Instance,
            };
        }

        // A reporter's Details link (e.g. of a MySQL reporter) opens the reporters' details page.
        protected override void DoAddSitemapNodes()
        {
            OzFeature.RedirectDetailsPagesOfChildTypes(typeof(OzMessageReporter));
        }

        /// <summary>
        /// Start reporting
        /// </summary>
        protected override void DoStart()
        {
            // Connects every stored reporter. Each one skips itself if it is unconfigured or
            // already connected.
            OzMessageReporterManager.Instance.Start();
        }

        /// <summary>
        /// Stop reportign
        /// </summary>
        protected override void DoStop()
        {
            OzMessageReporterManager.Instance.Stop();
        }
    }
}
