namespace Ozeki
{
    /// <summary>
    /// Holds entity types even though it is named for form types.
    /// </summary>
    public class OzBusinessFormTypeManager : OzItemManager<OzBusinessEntityType>
    {
		static readonly object _sync = new object();
		static OzBusinessFormTypeManager _instance;

		/// <summary>
		/// Returns the current instance of the business form type manager. Creates the object if not created yet.
		/// </summary>
		public static OzBusinessFormTypeManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzBusinessFormTypeManager();
						}
					}
				}
				return _instance;
			}
		}

		private OzBusinessFormTypeManager()
		{
			// Stored under AppData/CRM/BusinessFormTypes.
			MakePersistent("AppData", "CRM", "BusinessFormTypes", "BusinessFormType_");
		}
    }
}
