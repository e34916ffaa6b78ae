namespace Ozeki
{
	using Ozeki.Ext.Api.Http;

	internal class OzHttpApiAction_SendAlarmNotification
	{
		/// <summary>
		/// Answers the alarm notification action with an empty PBX response.
		/// </summary>
		/// <param name="request">The HTTP request that receives the response.</param>
		public static void Handle(OzApi_Context_HttpRequest request)
		{
			// The reply is built without reading the request, so it never reflects any alarm
			// content.
			OzHttpApiResponse_PBX response = new OzHttpApiResponse_PBX();

			request.Response = response;
		}
	}
}
