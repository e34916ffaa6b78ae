/*
 * Uses the Main component's rendered body as the whole layout body. Ajax update calls go only to
 * that component.
 */
#nullable disable

namespace Ozeki
{
    /// <summary>GPL: Main</summary>
    public class OzGPL_Main : OzGPL_MasterLayout
    {
        protected override string BuildHTMLBody(OzGSN gsn, OzHttpRequestParams r)
        {
            OzHttpRespPage mainResponse = gsn.GetComponent("Main").DoIndex(r);

            // If Main gives no response, the body is the empty string instead of null.
            if (mainResponse == null) { return ""; }

            return mainResponse.Body;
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
