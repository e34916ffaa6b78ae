namespace Ozeki
{
	public class OzBusinessEntityManager : OzItemManager<OzBusinessEntity>
	{
		static readonly object _sync = new object();
		static OzBusinessEntityManager _instance;

		/// <summary>
		/// Returns the current instance of the business entity manager. Creates the object if not created yet.
		/// </summary>
		public static OzBusinessEntityManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzBusinessEntityManager();
						}
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// Not persistent: entities live only in memory.
		/// </summary>
		private OzBusinessEntityManager()
		{
		}
	}
}
