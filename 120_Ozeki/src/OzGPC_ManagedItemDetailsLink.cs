/*
 * Hyperlink to a managed item's details page whose final address depends on the request it is
 * rendered in. The constructor resolves the target from the item's own URL, or from the basic
 * details button's URL when that is empty. On the first IndexB call the target is appended to the
 * current request path as the "a" query value and becomes the Href.
 */
namespace Ozeki
{
    public class OzGPC_ManagedItemDetailsLink : OzGPC_Hyperlink
    {
        /// <summary>
        /// The base receives an empty address; the real Href is set only when IndexB first runs.
        /// </summary>
        public OzGPC_ManagedItemDetailsLink(OzManagedItem c, string label)
            : base("", label)
        {
            _url = GetUrl(c);
        }

        public OzGPC_ManagedItemDetailsLink(OzManagedItem c)
            : this(c, "Details")
        { }

        protected virtual string GetUrl(OzManagedItem c)
        {
            string url = c.GetURL();
            if (string.IsNullOrEmpty(url))
                url = OzGPC_Button_DetailsBasic.GetUrl(c);

            return url;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // setOnce is only ever null or true, so Href is computed once from the first request
            // and reused afterwards.
            if (!setOnce.HasValue)
            {
                string url = GetUrl(r, _url);
                Href = url;

                setOnce = true;
            }
            base.IndexB(r);
        }

        /// <summary>
        /// For path "/admin" and url "x" this yields "/admin?a=x"; url is appended without
        /// encoding.
        /// </summary>
        public static string GetUrl(OzHttpRequestParams r, string url)
        {
            return r.Context.Request.Url.LocalPath + "?a=" + url;
        }

        private string _url;
        private bool? setOnce;
    }
}
