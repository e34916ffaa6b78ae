namespace Ozeki
{
	public class OzBusinessEventManager : OzItemManager<OzBusinessEvent>
	{
		static readonly object _sync = new object();
		static OzBusinessEventManager _instance;

		/// <summary>
		/// Returns the current instance of the business event manager. Creates the object if not created yet.
		/// </summary>
		public static OzBusinessEventManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzBusinessEventManager();
						}
					}
				}
				return _instance;
			}
		}

		private OzBusinessEventManager()
		{
			// Events persist under AppData/CRM/BusinessEvents, so every handled event is kept on
			// disk.
			MakePersistent("AppData", "CRM", "BusinessEvents", "BusinessEvent_");
		}
	}
}
