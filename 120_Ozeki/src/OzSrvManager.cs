/*
 * Keeps the persisted registry of services as a lazily created shared instance. It enforces unique
 * names and at most one service per single-instance type. Adding a service connects it, deleting
 * disconnects it, and updating does both in turn. Each of these runs as a background job before
 * the base event fires. Start and Stop apply the same connect and disconnect rules to every stored
 * service.
 */
namespace Ozeki
{
    using System.Linq;

    [OzA_NiceTypeName("Services")]
	[OzA_Icon("PC_Icon.svg")]
	[OzA_Description("Provide services to users")]
	public class OzSrvManager : OzItemManager<OzSrv>
	{
		private static readonly object _sync = new object();
		private static OzSrvManager _instance = null;

		public static OzSrvManager Instance
		{
			get
			{
				if (_instance is null)
				{
					lock (_sync)
					{
						_instance ??= new OzSrvManager();
					}
				}

				return _instance;
			}
		}

		protected OzSrvManager()
		{
			// The manager registers itself as the default manager for OzSrv items.
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzSrv), this, true);

			AddConstraint_UniqueName();
			AddConstraint(new OzConstraint_Srv_SingleInstance());

			MakePersistent("Communication", "Servers", "Srv_");
		}

		public void Start()
		{
			ConnectServers();
		}

		private void ConnectServers()
		{
			foreach (var srv in Select().Query())
			{
				ConnectServer(srv);
			}
		}

		private void ConnectServer(OzSrv srv)
		{
			var cm = srv.ConnectionMode;
			switch (cm)
			{
				case OzConnectionMode.ManualOnly:
					return;
				case OzConnectionMode.ManageableOzeki:
					// A manageable service connects here only if ConnectOnStartup is set. Modes
					// the switch does not list are left alone.
					if (srv.ConnectOnStartup)
					{
						srv.ConnectManaged();
					}
					break;
			}
		}

		public void AddWithoutStart(OzSrv item)
		{
			MasterAdd(item, OzUpdateEventType.Added, out _);
		}

		protected override void CallOnItemAdded(OzSrv srv)
		{
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzSrvManager/OnItemAdded",() => ConnectServer(srv));
			base.CallOnItemAdded(srv);
		}

		protected override void CallOnItemDeleted(OzSrv srv, bool raiseEvent = true)
		{
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzSrvManager/OnItemDeleted", () => DisconnectServer(srv));
			base.CallOnItemDeleted(srv, raiseEvent);
		}

		protected override void CallOnItemUpdated(OzSrv srv, bool raiseEvent = true)
		{
			// Disconnecting and then reconnecting in one job restarts an updated service with its
			// new settings. DisconnectServer acts only on Connected services, so one that is still
			// Connecting is not stopped first.
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzSrvManager/OnItemUpdated", () =>
			{
				DisconnectServer(srv);
				ConnectServer(srv);
			});
			base.CallOnItemUpdated(srv, raiseEvent);
		}

		public void Stop()
		{
			DisconnectServers();
		}

		private void DisconnectServers()
		{
			foreach (var srv in Select().Query())
			{
				DisconnectServer(srv);
			}
		}

		private void DisconnectServer(OzSrv srv)
		{
			var cm = srv.ConnectionMode;
			if (cm == OzConnectionMode.ManualOnly)
			{
				return;
			}

			// Services in any state other than Connected are skipped.
			if (srv.ConnectionState == OzConnectionState.Connected)
			{
				srv.DisconnectManaged();
			}
		}
    }

    public class OzConstraint_Srv_SingleInstance : OzConstraint<OzSrv>
    {
        public override bool Add(OzSrv item)
        {
            // Types without IOzSingleInstance always pass. A single-instance service is refused
            // when one of exactly the same runtime type already exists, so a subclass counts as a
            // different type.
            if (item is not IOzSingleInstance)
            {
                return true;
            }

            return OzSrvManager.Instance.FirstOrDefault(x => x.GetType() == item.GetType()) is null;
        }


        public override string ToString()
        {
            return "You have reached the allowed number of services of this type.";
        }
    }
}
