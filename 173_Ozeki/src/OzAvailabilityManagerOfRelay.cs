namespace Ozeki
{
	/// <summary>
	/// Availabilities kept by the relay controller of this station, stored in files under
	/// P2P/P2P_AvailabilitiesOfRelay through the persistence settings applied in ConstructorInit.
	/// </summary>
	public class OzAvailabilityManagerOfRelay : OzAvailabilityManager {
		private static readonly object _sync = new object();

		private static OzAvailabilityManagerOfRelay _instance = null;
		public static OzAvailabilityManagerOfRelay Instance {
			get {
				if(_instance == null) {
					lock(_sync) {
						if(_instance == null) {
							_instance = new OzAvailabilityManagerOfRelay();
						}
					}
				}
				return _instance;
			}
		}

		protected override void ConstructorInit() {
			this.Name = "Availabilities at relay";

			OzPersistenceFileConfig apc = this.CreatePersistanceFileConfig(new string[] { "P2P", "P2P_AvailabilitiesOfRelay", "avatrl_" });
			apc.Md5FileNames = true;
			this.MakePersistent(apc);
		}

		protected override void DisposeInit() {
		}

		public OzAvailabilityManagerOfRelay() {
		}
	}
}
