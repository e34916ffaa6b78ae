/*
 * Provides one shared availability manager for the domain controller, created on first access to
 * Instance. Its ConstructorInit override names it and sets up file persistence from three path
 * strings, with the Md5FileNames option turned on.
 */
namespace Ozeki
{
	using Ozeki.Libs.Rest;
	using Ozeki.VoIP;
	using Ozeki.Ext.P2P;
	using Ozeki.Ext.P2P.QuickAccess;
	using Ozeki.Ext.P2P.S2S;
	
	public class OzAvailabilityManagerOfDomainController: OzAvailabilityManager {
		private static readonly object _sync = new object();

		#region Singleton implementation
		private static OzAvailabilityManagerOfDomainController _instance = null;
		public static OzAvailabilityManagerOfDomainController Instance {
			get {
				if(_instance == null) {
					lock(_sync) {
						// Checked again inside the lock so that two threads that both saw null
						// cannot each create an instance.
						if(_instance == null) {
							_instance = new OzAvailabilityManagerOfDomainController();
						}
					}
				}
				return _instance;
			}
		}
		#endregion

		#region Constructor and deconstructor methods
		protected override void ConstructorInit() {
			this.Name = "Availabilities at DomainController";

			OzPersistenceFileConfig apc = this.CreatePersistanceFileConfig(new string[] { "P2P", "P2P_AvailabilitiesOfDomainController", "avatdc_" });
			apc.Md5FileNames = true;
			this.MakePersistent(apc);
		}

		protected override void DisposeInit() {
		}
		#endregion

		#region Constructors
		public OzAvailabilityManagerOfDomainController() {
		}
		#endregion
	}
}
