/*
 * Converts OzWebRequestMethod to HTTPRequestMethod: Get becomes GET, and Post or any other value
 * becomes POST.
 */
namespace Ozeki
{
	public static class OzWebRequestMethodEx
	{
		public static HTTPRequestMethod ToHTTPRequestMethod(this OzWebRequestMethod method)
		{
			switch (method)
			{
			case OzWebRequestMethod.Get:
				return HTTPRequestMethod.GET;
			case OzWebRequestMethod.Post:
			default:
				return HTTPRequestMethod.POST;
			}
		}
	}
}
