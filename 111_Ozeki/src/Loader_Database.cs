namespace Ozeki
{
	/// <summary>
	/// Represents a loader class responsible for initializing types and features related to the Database Export.
	/// </summary>
	public class Loader_Database: OzLoader
	{
		/// <summary>
		/// Creates a new types without initializing them.
		/// </summary>
		/// <param name="context">Context  of the types being created</param>
		public override void CreateTypes( object context)
		{
            
		}

        /// <summary>
        ///  Creates a new features without initializing them.
        /// </summary>
        /// <param name="context">Context  of the features being created</param>
        public override void CreateFeatures(object context)
		{
            // Adds the single shared instance of the export feature, so every caller gets the same
            // object.
            OzFeatureManager.Instance.Add(OzFeatureSQLExport.Instance);
		}

		/// <summary>
		/// Creates a new applications without initializing them.
		/// </summary>
		/// <param name="context">Context  of the applications being created</param>
		public override void CreateApps(object context)
		{
            
		}
	}
}
