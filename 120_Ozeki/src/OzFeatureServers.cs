/*
 * Turns on the services part of the system. It registers the settings and details pages and the
 * type selector for OzSrv, and it declares that the authentication and communication features come
 * first. On start, a background job connects every service flagged ConnectOnStartup. On stop, each
 * service that is not Disconnected is disconnected. One shared instance is created lazily through
 * Instance.
 */
namespace Ozeki
{
	[OzA_NiceTypeName("Servers")]
	public class OzFeatureServers : OzFeature
	{
		protected override void DoInitialize()
		{
		}

		protected override void DoAddSitemapNodes()
		{
			OzAppControlPanel.RegisterSettingsPage(typeof(Page_Manager<OzSrv>));
			OzSiteMap.Instance.AddDetailsPage<OzSrv>(typeof(Page_SrvDetails), true);
			OzFeature.RedirectDetailsPagesOfChildTypes(typeof(OzSrv));
		}

		protected override void DoRegisterTypes()
		{
            OzEntityDescription<OzSrv>.Get.TypeSelector = typeof(OzGPC_TypeSelector_Srv);
		}

		protected override OzFeature[] DoGetDependencies()
		{
			return new OzFeature[] { OzFeatureAuthentication.Instance, OzFeatureCommunication.Instance };
		}

		protected override void DoStart()
		{
			// DoStart returns at once. The connect loop and base.DoStart run later on a background
			// job, so the base start happens only after Connect has been called on each startup
			// service.
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzFeatureServers/DoStart", startInBackground);
		}

		private void startInBackground()
		{
			foreach (var s in OzSrvManager.Instance.Select().Where(x => x.ConnectOnStartup).Query())
			{
				s.Connect();
			}
			base.DoStart();
		}

		protected override void DoStop()
		{
			// Only services not already Disconnected are stopped; Disconnect would return early
			// for them anyway.
			foreach (var s in OzSrvManager.Instance.Select().Where(x => x.ConnectionState != OzConnectionState.Disconnected).Query())
			{
				s.Disconnect();
			}
			base.DoStop();
		}

		private static readonly object _sync = new object();
		private static OzFeatureServers _instance;

		public static OzFeatureServers Instance
		{
			get
			{
				if (_instance is not null)
				{
					return _instance;
				}

				// This is double-checked locking: the outer test skips the lock once the instance
				// exists, and the inner test stops two racing threads from each creating one.
				lock (_sync)
				{
					if (_instance is not null)
					{
						return _instance;
					}

					_instance = new OzFeatureServers();
					return _instance;
				}
			}
		}

		protected OzFeatureServers()
		{
		}
	}
}
