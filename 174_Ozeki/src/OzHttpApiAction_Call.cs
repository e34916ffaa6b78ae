namespace Ozeki
{
	using Ozeki.Ext.Api.Http;

	internal class OzHttpApiAction_Call
	{
		/// <summary>
		/// Answers the call action with an empty PBX response.
		/// </summary>
		/// <param name="request">The HTTP request that receives the response.</param>
		public static void Handle(OzApi_Context_HttpRequest request)
		{
			// A freshly created response carries no code or message; nothing in the request is
			// read.
			OzHttpApiResponse_PBX response = new OzHttpApiResponse_PBX();

			request.Response = response;
		}
	}
}
