/*
 * Context for a page view, holding the request and a response that another party supplies. Setting
 * Response signals ResponseAvailable so that a waiting thread can read the response.
 */
using System.Runtime.Serialization;
using System.Threading;

namespace Ozeki
{
    [DataContract(Name = "OzContext_WebPageView", Namespace = "Ozeki")]
    public class OzContext_WebPageView : OzContext
    {
        public ManualResetEvent ResponseAvailable { get; }
        public OzHttpRequestParams Request;
        public OzGPC _response;

        public OzGPC Response
        {
          get
          {
              return _response;
          }
          set
          {
              _response = value;
              // A manual-reset event stays signalled, so every current and later wait returns at
              // once; assigning _response directly does not signal it.
              ResponseAvailable.Set();
          }
        }

        public OzContext_WebPageView()
        {
            ResponseAvailable = new ManualResetEvent(false);
        }
    }
}
