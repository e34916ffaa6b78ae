/*
 * Business event carrying the HTTP request parameters of a page view; the hub's Activator call
 * relies on the parameterless constructor.
 */
namespace Ozeki
{
    public class OzBusinessEvent_WebPageView : OzBusinessEvent
    {
        public OzHttpRequestParams Request;
        
        public OzBusinessEvent_WebPageView()
        {
        }

        public OzBusinessEvent_WebPageView(OzHttpRequestParams request) : this()
        {
            Request = request;
        }
    }
}
