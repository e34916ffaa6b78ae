#nullable disable
namespace Ozeki
{
    /// <summary>
    /// A layout that builds the page body itself around the page's components; the web server
    /// puts the document with the collected head elements around it.
    /// </summary>
    public abstract class OzGPL_MasterLayout : OzGPLBase
    {
        /// <summary>
        /// Nothing is rendered once the response is closed (a redirect was sent).
        /// </summary>
        public override OzHttpRespPage Index(OzGSN ozgsn, OzHttpRequestParams r)
        {
            if (r != null && r.Context != null && r.Context.Response.IsClosed)
                return null;

            if (r != null)
            {
                if (AjaxDisabled)
                    r.OnLoads.Add("ajaxDisabled = true;");
                if (WebsocketDisabled)
                    r.OnLoads.Add("websocketDisabled = true;");
            }

            string body = BuildHTMLBody(ozgsn, r);
            if (r != null && r.Context != null && r.Context.Response.IsClosed)
                return null;

            return new OzHttpRespPage(body);
        }

        /// <summary>
        /// Pages of this layout do not poll for ajax updates.
        /// </summary>
        public bool AjaxDisabled { get; set; }

        /// <summary>
        /// Pages of this layout get no web socket updates.
        /// </summary>
        public bool WebsocketDisabled { get; set; }

        /// <summary>
        /// The HTML of the page body.
        /// </summary>
        protected abstract string BuildHTMLBody(OzGSN gsn, OzHttpRequestParams r);
    }
}
