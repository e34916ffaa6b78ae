/*
 * Defines a managed item that holds one serialized Content string under an inherited ID. It also
 * defines a manager for these items, created once on first use and shared through Instance.
 */
namespace Ozeki
{
	public class OzChangeLogUrlManager : OzItemManager<OzChangeLogUrl>
	{
		#region singleton

		private static OzChangeLogUrlManager _instance;

		private static readonly object _sync = new object();

		public static OzChangeLogUrlManager Instance
		{
			get
			{
				// The second null check inside the lock stops two threads that both saw null from
				// each creating a manager.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
							_instance = new OzChangeLogUrlManager();
					}
				}

				return _instance;
			}
		}

		#endregion singleton
	}

	public class OzChangeLogUrl : OzManagedItem
	{
		[System.Runtime.Serialization.DataMember]
		public string Content
		{
			get;
			set;
		}
		public OzChangeLogUrl() { }

		public OzChangeLogUrl(string id, string content) { ID = id; Content = content; }
	}
}
