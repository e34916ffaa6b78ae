/*
 * Defines a managed item with a serialized Content string and an inherited ID. Its manager is
 * created lazily on the first read of Instance, and that one object is then returned on every
 * later read.
 */
namespace Ozeki
{
	public class OzDetailedDescriptionUrl : OzManagedItem
	{
		[System.Runtime.Serialization.DataMember]
		public string Content
		{
			get;
			set;
		}
		public OzDetailedDescriptionUrl() { }

		public OzDetailedDescriptionUrl(string id, string content) { ID = id; Content = content; }
	}

	public class OzDetailedDescriptionUrlManager : OzItemManager<OzDetailedDescriptionUrl>
	{
		#region singleton

		private static OzDetailedDescriptionUrlManager _instance;

		private static readonly object _sync = new object();

		public static OzDetailedDescriptionUrlManager Instance
		{
			get
			{
				// The outer check avoids taking the lock once the instance exists. The inner one
				// ensures that only one thread constructs it.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
							_instance = new OzDetailedDescriptionUrlManager();
					}
				}

				return _instance;
			}
		}

		#endregion singleton
	}
}
