/*
 * Keeps one shared manager for address owner records, persisted under AppData/CRM/AddressOwner,
 * and answers "which address of this customer has this name" from a per-customer cache. On a cache
 * miss, GetCustomerAddressFromCache queries the owner rows with OwnerTypeID "1" for the customer
 * and resolves each through OzAddressManager's cache. Instance creates the manager lazily, and
 * Setup must finish before the instance is published.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki {
	/// <summary>
	/// Managed OzAddressOwner objects
	/// </summary>
	public class OzAddressOwnerManager : OzItemManager<OzAddressOwner> {
		/// <summary>
		/// Maps a customer ID to that customer's addresses keyed by address name. It is also the
		/// lock object, so Setup has to create it before any lookup runs.
		/// </summary>
		Dictionary<string, Dictionary<string, OzAddress>> CustomerCache;

		void createCustomerCache() {
			CustomerCache = new Dictionary<string, Dictionary<string, OzAddress>>();
		}

		public OzAddress GetCustomerAddressFromCache(string customerID, string addressName) {
			Dictionary<string, OzAddress> dict = null;
			lock( CustomerCache ) {
			if( CustomerCache.ContainsKey( customerID ) ) {
				dict = CustomerCache[customerID];
				OzAddress address;
				if( dict.TryGetValue( addressName, out address ) ) {
					return address;
				}
			}

			// Also runs when the customer's dictionary exists but lacks the name, so each such
			// miss reloads all of the customer's owner rows.
			var l = Select().Where( x => x.OwnerTypeID == "1" && x.OwnerID == customerID ).Query();
			if( l.Count == 0 ) {
				return null;
			}

			// When the query finds no rows, the method returns before this point, so nothing is
			// cached for that customer.
			if( dict == null ) {
				dict = new Dictionary<string, OzAddress>();
				CustomerCache.Add( customerID, dict );
			}

			foreach( var addr in l ) {
				var address = OzAddressManager.Instance.Cache( addr.AddressID );
				if( address == null ) { continue; }
				// When two addresses share a name, the first one found is kept.
				if( dict.ContainsKey( address.Name ) ) { continue; }

				dict.Add( address.Name, address );
			}

			if( !dict.ContainsKey( addressName ) ) {
				return null;
			}
			return dict[addressName];
			}
		}

		static readonly object _sync = new object();
		static volatile OzAddressOwnerManager _instance;

		/// <summary>
		/// Gets the singleton instance of the OzAddressOwnerManager class
		/// </summary>
		public static OzAddressOwnerManager Instance { 
			get {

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

				var instance = new OzAddressOwnerManager();
				instance.Setup();
				// Assigned only after Setup completes, so a thread reading the volatile field
				// outside the lock never gets a manager whose cache is still null.
				_instance = instance;
			}
		}
		
		private OzAddressOwnerManager()
		{
		}
		void Setup() {
			MakePersistent("AppData", "CRM", "AddressOwner", "AO_");
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzAddressOwner), this, true);
			createCustomerCache();
		}
	}
}
