/*
 * Feature that starts and stops the Contact ID receiver and sender singletons and registers their
 * types for selection. Starting runs as a background job, while stopping runs synchronously and
 * stops the sender before the receiver. It declares OzFeatureBackground as a dependency because
 * DoStart runs on that feature's background thread. Loader_AvAlarm adds the feature to the feature
 * manager.
 */
using Ozeki;
using Ozeki.Base;

namespace Ozeki
{
	public class OzFeatureAlarmAV: OzFeature
	{
		static readonly object _sync = new object();

        static OzFeatureAlarmAV _instance;

		protected override void  DoStart()
		{
            // The job is queued and DoStart returns before the receiver and sender have started.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzFeatureAlarmAV/DoStart", () =>
			{
				OzC_ContactIDReceiver.Instance.Start();
				OzC_ContactIDSender.Instance.Start();
			});
		}

		protected override void  DoStop()
		{
			OzC_ContactIDSender.Instance.Stop();
			OzC_ContactIDReceiver.Instance.Stop();
		}

		protected override void DoInitialize()
		{
		}

		protected override OzFeature[] DoGetDependencies()
		{
            return new[] { OzFeatureBackground.Instance };
		}

		protected override void DoRegisterTypes()
		{
			// The sender is registered both as a notification channel and as an OzC; the VoIP call
			// only as a channel, the receiver as an alarm source and an OzC.
			OzTypeSelector_Reg<IOzNotificationChannel>.RegisterType(typeof(OzC_ContactIDSender));
			OzTypeSelector_Reg<IOzNotificationChannel>.RegisterType(typeof(OzC_VoIPCall_DesktopImp));
			OzTypeSelector_Reg<IOzAlarmSource>.RegisterType(typeof(OzC_ContactIDReceiver));
			OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzC_ContactIDSender));
			OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzC_ContactIDReceiver));
		}

		/// <summary>
		/// Double-checked locking keeps a single feature instance.
		/// </summary>
		public static OzFeatureAlarmAV Instance
		{
			get
			{
				if (_instance != null)
					return _instance;

				lock (_sync)
				{
					if (_instance != null)
						return _instance;

					_instance = new OzFeatureAlarmAV();

					return _instance;
				}
			}
		}

		#region Initialize

		private OzFeatureAlarmAV()
		{
			M.LogSource = OzLogSource.Create("Alarm");
		}

		#endregion
	}

	public class Loader_AvAlarm: OzLoader
	{
		public override void CreateTypes(object context)
		{
		}

		public override void CreateFeatures(object context)
		{
			OzFeatureManager.Instance.Add(OzFeatureAlarmAV.Instance);
		}

		public override void CreateApps(object context)
		{
		}
    }
}
