namespace Ozeki
{
    /// <summary>
    /// Example loader for all business features in Ozeki.
	/// </summary>
	/// <remarks>
    /// Implements the <c>Ozeki.OzLoader</c> interface for notifying ozeki that these types and apps are defined and can be used, what is necessary so that other
    /// business logics can use these types and apps. This is mainly important when a package is considered external.
	/// </remarks>
	public class Loader_Charts : OzLoader
	{
		#region methods
		
		/// <summary>
		/// Creates intrinsic types within the business system.
		/// </summary>
		/// <remarks>
		/// If you implement new types in the system you should flag that in this method.
		/// </remarks>
		public override void CreateTypes(object context)
		{
        }

		/// <summary>
        /// Creates intrinsic business features within the business system
		/// </summary>
		public override void CreateFeatures(object context)
		{

		}

		/// <summary>
        /// Creates all the business logic applications defined in this business logic
		/// </summary>
		public override void CreateApps(object context)
		{

		}

		#endregion
	}
}
