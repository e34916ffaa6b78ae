/*
 * Holds the contact info types in a single persisted item manager that is created once behind a
 * lock. UpdateEntityTypes seeds the seven fixed IDs "1" to "7" when they are missing, and Cache
 * memoizes lookups by ID.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki
{
	public class OzContactInfoTypeManager : OzItemManager<OzContactInfoType>
	{
		private ConcurrentDictionary<string, OzContactInfoType> CacheData;
		
		public const string Type_Email    = "1";
		public const string Type_Phone    = "2";
		public const string Type_Twitter  = "3";
		public const string Type_Webpage  = "4";
		public const string Type_Skype    = "5";
		public const string Type_Facebook = "6";
		public const string Type_LinkedIn = "7";
		
		private static OzContactInfoTypeManager _instance;
		
		private void createIDCache()
		{
			CacheData = new ConcurrentDictionary<string, OzContactInfoType>();
		}
		
		/// <summary>
		/// Returns the cached entry, or loads it through the indexer and caches it. A null result
		/// is not cached, so a later call retries; cached entries are never refreshed.
		/// </summary>
		public OzContactInfoType Cache(string id)
		{
			OzContactInfoType ret;
			if(CacheData.TryGetValue(id, out ret)){
				return ret;
			}
			OzContactInfoType itm = this[id];
			if(itm == null){
				return null;
			}
			CacheData.TryAdd(id, itm);
			return itm;
		}
		
		public void UpdateEntityTypes()
		{
			AddEntityType(Type_Email,    "Email");
			AddEntityType(Type_Phone,    "Phone");
			AddEntityType(Type_Twitter,  "Twitter");
			AddEntityType(Type_Webpage,  "Webpage");
			AddEntityType(Type_Skype,    "Skype");
			AddEntityType(Type_Facebook, "Facebook");
			AddEntityType(Type_LinkedIn, "LinkedIn");
		}
		
		/// <summary>
		/// Skips any ID that already exists, so calling UpdateEntityTypes again adds nothing.
		/// </summary>
		private void AddEntityType(string id, string typename)
		{
			if (Select().Where(x => x.ID == id).Query().Count > 0) {
				return;
			}
			OzContactInfoType type = new OzContactInfoType();
			type.ID = id;
			type.Name = typename;
			Add(type);
		}
		
		private static readonly object _sync = new object();
		
		public static OzContactInfoTypeManager Instance
		{
			get
			{
				createInstance();
				return _instance;
			}
		}
		
		/// <summary>
		/// The second check inside the lock stops two racing callers from each building an
		/// instance. _instance is assigned only after setup has run.
		/// </summary>
		private static void createInstance()
		{
			if(_instance != null)
				return;
			lock(_sync){
				if(_instance != null)
					return;
				OzContactInfoTypeManager inst = new OzContactInfoTypeManager();
				inst.setup();
				_instance = inst;
			}
		}
		
		private OzContactInfoTypeManager()
		{}
		
		/// <summary>
		/// Cache needs the dictionary created here.
		/// </summary>
		private void setup()
		{
			MakePersistent("AppData", "CRM", "ContactInfoType", "CIT_");
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzContactInfoType), this, true);
			createIDCache();
		}
	}
}
