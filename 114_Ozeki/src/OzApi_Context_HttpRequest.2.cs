/*
 * Wraps an HTTP request as an API context, keeping the request so a response can be attached to
 * it.
 */
namespace Ozeki
{
	public class OzApi_Context_HttpRequest : OzApi_Context
	{
		public OzHttpRequestParamsBasic Request;
		public OzApi_CommandResult Response;

		public OzApi_Context_HttpRequest(OzHttpRequestParamsBasic request) :
			base(request.RequestParamList)
		{
			Request = request;
		}
	}

}
