namespace Ozeki
{
	/// <summary>
	/// Contains nothing.
	/// </summary>
	public class OzGPC_Null:OzGPC
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OzGPC_Null"/> class.
		/// </summary>
		public OzGPC_Null()
			: base()
		{
			
		}

		/// <summary>
		/// Updates if needed.
		/// </summary>
		/// <param name="request">The request.</param>
		protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
		{
		}

		/// <summary>
		/// Updates requested by identifier.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns></returns>
		public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams request)
		{
			// Returning false reports that this control never handles an update request by
			// identifier, since it has no content to refresh.
			return false;
		}
	}
}
