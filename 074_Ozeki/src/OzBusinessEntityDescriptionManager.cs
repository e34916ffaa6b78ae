using System;

using Ozeki.UnitTest;


namespace Ozeki
{
    public class OzBusinessEntityDescriptionManager : OzItemManager<OzBusinessEntityDescription>
    {
		static readonly object _sync = new object();
		static OzBusinessEntityDescriptionManager _instance;

        /// <summary>
        /// Always returns null regardless of the ID passed.
        /// </summary>
        public Type CreateType( string entityDescriptionID)
        {
        return null;
        }
		/// <summary>
		/// Returns the current instance of the business entity description manager. Creates the object if not created yet.
		/// </summary>
		public static OzBusinessEntityDescriptionManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzBusinessEntityDescriptionManager();
						}
					}
				}
				return _instance;
			}
		}

        /// <summary>
        /// Private so that the only instance comes from Instance.
        /// </summary>
        private OzBusinessEntityDescriptionManager()
		{
			// Stored under AppData/CRM/BusinessEntityDescriptions with this file prefix.
			MakePersistent("AppData", "CRM", "BusinessEntityDescriptions", "BusinessEntityDescription_");
		}
    }
}
