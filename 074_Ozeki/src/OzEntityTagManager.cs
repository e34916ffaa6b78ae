using Ozeki;

namespace Ozeki {
	/// <summary>
	/// Manage entity tags
	/// </summary>
	public class OzEntityTagManager : OzItemManager<OzEntityTag>
	{
		static readonly object _sync = new object();
		static OzEntityTagManager _instance;

		/// <summary>
		/// Adds a new tag to the table
		/// </summary>
		/// <param name="entityTypeID">Entity type ID</param>
		/// <param name="entityID">Entity ID</param>
		/// <param name="tagtypeID">Tag type ID</param>
		/// <param name="value">Tag value</param>
		public void AddTag(string entityTypeID, string entityID, string tagtypeID, string value) {
			var tag = new OzEntityTag();
			tag.OwnerTypeID = entityTypeID;
			tag.OwnerID = entityID;
			tag.TagTypeID = tagtypeID;
			tag.Value = value;
			base.Add(tag);
		}

		/// <summary>
		/// Gets the singleton instance of the OzEntityTagManager class
		/// </summary>
		public static OzEntityTagManager Instance { 
			get {

				// Creation is routed through CreateInstance so Setup runs exactly once, inside the
				// lock, before the instance is handed out.
				CreateInstance();
				return _instance;
			} 
		}


		private static void CreateInstance() {
			if( _instance != null ) {
				return;
			}

			lock( _sync ) {
				
				if( _instance != null ) {
					return;
				}
				_instance = new OzEntityTagManager();
				// Setup runs after construction, under the lock, so the persistent store and the
				// default-manager registration are in place before any other caller can reach the
				// instance.
				_instance.Setup();
			}
		}
		
		private OzEntityTagManager()
		{
		}
		void Setup() {
			MakePersistent("AppData", "CRM", "EntityTag", "ET_");
			// Registers this manager as the default handler for OzEntityTag items.
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzEntityTag), this, true);
		}
	}
}
