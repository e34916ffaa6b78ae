#nullable disable
namespace Ozeki
{
    /// <summary>Ozeki Base Page Layout. All layouts should extend this class at some point</summary>
    public class OzGPLBase : OzGPCBase
    {
        /// <summary>
        /// Default returns an empty page; layouts override this or BuildHTMLBody.
        /// </summary>
        public virtual OzHttpRespPage Index(OzGSN ozgsn, OzHttpRequestParams r)
        {
            return new OzHttpRespPage();
        }

        /// <summary>Updates the page with the id (qlid) if found</summary>
        public virtual bool IndexAjax_UpdateRequestedByID(OzGSN ozgsn, OzHttpRequestParams r) { return false; }

        /// <summary>Updates all qlid-ed components (interval only)</summary>
        public virtual void IndexAjax_UpdateIfNecessary(OzGSN ozgsn, OzHttpRequestParams r) { }

        /// <summary>
        /// All page layouts derive from this base.
        /// </summary>
        public OzGPLBase() : base() { }
    }
}
