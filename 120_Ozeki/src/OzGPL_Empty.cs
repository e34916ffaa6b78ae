/*
 * Renders and updates only the page's Main component, with no surrounding layout markup. Every
 * call passes straight to that component.
 */
#nullable disable
namespace Ozeki
{
    /// <summary>
    /// GPL: Empty layout. Contains only the main component
    /// </summary>
    public class OzGPL_Empty : OzGPLBase
    {
        public override OzHttpRespPage Index(OzGSN ozgsn, OzHttpRequestParams r)
        {
            // When the response is already closed, nothing is rendered and null is returned. A
            // null request or context skips this check.
            if (r != null && r.Context != null && r.Context.Response.IsClosed) { return null; }

            return ozgsn.GetComponent("Main").DoIndex(r);
        }

        public override bool IndexAjax_UpdateRequestedByID(OzGSN ozgsn, OzHttpRequestParams r)
        {
            return ozgsn.GetComponent("Main").IndexAjax_UpdateRequestedByID(r);
        }

        public override void IndexAjax_UpdateIfNecessary(OzGSN ozgsn, OzHttpRequestParams r)
        {
            ozgsn.GetComponent("Main").IndexAjax_UpdateIfNecessary(r);
        }
    }
}
