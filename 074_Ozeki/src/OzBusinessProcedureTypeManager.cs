namespace Ozeki
{
	public class OzBusinessProcedureTypeManager : OzItemManager<OzBusinessProcedureType>
	{
		static readonly object _sync = new object();
		static OzBusinessProcedureTypeManager _instance;

		/// <summary>
		/// Returns the current instance of the business procedure type manager. Creates the object if not created yet.
		/// </summary>
		public static OzBusinessProcedureTypeManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzBusinessProcedureTypeManager();
						}
					}
				}
				return _instance;
			}
		}

		private OzBusinessProcedureTypeManager()
		{
			// Registers this as the default manager for procedure types.
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzBusinessProcedureType), this, true);
			// Enforces unique names, so each name refers to exactly one procedure type.
			AddConstraint_UniqueName();
			
			// The file prefix is spelled this way on disk, so changing it would leave existing
			// files under the old prefix.
			MakePersistent("AppData", "CRM", "BusinessProcedureTypes", "BusinessProceudreType_");
		}

	}
}
