/*
 * A page that asks the client to close the connection after its response.
 */
#nullable disable
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Server answer
    /// To close the connection
    /// </summary>
    public class Page_Close : OzGPC_List
    {
        public override void IndexB(OzHttpRequestParams r)
        {
            // Sets HTTP/1.0 and the close headers before the base renders the list, so they are in
            // place before any output.
            r.Context.Response.ProtocolVersion = HttpVersion.Version10;
            r.Context.Response.AddHeader("Connection", "close");
            r.Context.Response.AddHeader("x-ozeki", "close");

            base.IndexB(r);
        }
    }
}
