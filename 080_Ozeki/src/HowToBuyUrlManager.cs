/*
 * Pairs a manager, created once and exposed through Instance, with the item type it stores. Each
 * item is an ID plus a serialized Content string.
 */
namespace Ozeki
{
	public class OzHowToBuyUrlManager : OzItemManager<OzHowToBuyUrl>
	{
		#region singleton

		private static OzHowToBuyUrlManager _instance;

		private static readonly object _sync = new object();

		public static OzHowToBuyUrlManager Instance
		{
			get
			{
				// The check is repeated under _sync so that concurrent first callers end up with
				// the same instance.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
							_instance = new OzHowToBuyUrlManager();
					}
				}

				return _instance;
			}
		}

		#endregion singleton
	}

	public class OzHowToBuyUrl : OzManagedItem
	{
		[System.Runtime.Serialization.DataMember]
		public string Content
        {
			get;
			set;
        }
		public OzHowToBuyUrl() { }

		public OzHowToBuyUrl(string id, string content) { ID = id; Content = content; }
	}
}
