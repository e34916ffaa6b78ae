namespace Ozeki
{
    /// <summary>
    /// Registry of event types. Entries are looked up by Name when a message arrives.
    /// </summary>
    public class OzBusinessEventTypeManager : OzItemManager<OzBusinessEventType>
    {
		static readonly object _sync = new object();
		static OzBusinessEventTypeManager _instance;

		/// <summary>
		/// Returns the current instance of the business event type manager. Creates the object if not created yet.
		/// </summary>
		public static OzBusinessEventTypeManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzBusinessEventTypeManager();
						}
					}
				}
				return _instance;
			}
		}

        private OzBusinessEventTypeManager()
		{
			// Event types persist under AppData/CRM/BusinessEventTypes.
			MakePersistent("AppData", "CRM", "BusinessEventTypes", "BusinessEventType_");
		}
    }
}
