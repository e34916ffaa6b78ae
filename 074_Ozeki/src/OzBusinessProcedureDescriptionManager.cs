namespace Ozeki
{
    public class OzBusinessProcedureDescriptionManager : OzItemManager<OzBusinessProcedureDescription>
    {
		static readonly object _sync = new object();
		static OzBusinessProcedureDescriptionManager _instance;

		/// <summary>
		/// Returns the current instance of the business procedure description manager. Creates the object if not created yet.
		/// </summary>
		public static OzBusinessProcedureDescriptionManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzBusinessProcedureDescriptionManager();
						}
					}
				}
				return _instance;
			}
		}

        /// <summary>
        /// Private so that the persisted registry exists only through Instance.
        /// </summary>
        private OzBusinessProcedureDescriptionManager()
		{
			// Descriptions are persisted under AppData/CRM/BusinessProcedureDescriptions with this
			// file prefix.
			MakePersistent("AppData", "CRM", "BusinessProcedureDescriptions", "BusinessProcedureDescription_");
		}
    }
}
