/*
 * Carries an HTTP request's parameter list into command execution and holds the response produced
 * for it.
 */
namespace Ozeki
{
	public class OzApi_Context_HttpRequest : OzApi_Context
	{
		public OzHttpRequestParamsBasic Request;
		public OzApi_CommandResult Response;
		
		public OzApi_Context_HttpRequest(OzHttpRequestParamsBasic r) : base(r.RequestParamList)
		{
			this.Request = r;
		}
	}
}
