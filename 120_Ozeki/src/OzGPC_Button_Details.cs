using System;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Web;
using Ozeki.Maintainance;

namespace Ozeki
{
    /// <summary>
    /// Button to open form for a single object.
    /// Browse mode.
    /// </summary>
    public class OzGPC_Button_Details : OzGPC_Button_Url
    {
        /// <summary>
        /// Holds the item link until IndexB turns it into the click script. It is cleared
        /// afterwards.
        /// </summary>
        private string _url;
        /// <summary>
        /// Stays null until the click script is set, so the script is built at most once per
        /// button.
        /// </summary>
        private bool? flag;

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_Button_Details"/> class.
        /// </summary>
        /// <param name="c">The Item.</param>
        /// <param name="label">The name of the button.</param>
        public OzGPC_Button_Details(OzManagedItem c, string label)
            : base("", label)
        {
            _url = GetUrl(c);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_Button_Details"/> class.
        /// </summary>
        /// <param name="c">The Item.</param>
        public OzGPC_Button_Details(OzManagedItem c) : this(c,"Details")
        {
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <param name="c">The Item.</param>
        /// <returns></returns>
        protected virtual string GetUrl(OzManagedItem c)
        {
            var url = c.GetURL();
            if (string.IsNullOrEmpty(url)) url = OzGPC_Button_DetailsBasic.GetUrl(c);
            // The no-cache random suffix is added only to a non-empty URL, so an item with no link
            // keeps an empty URL.
            if (!string.IsNullOrEmpty(url)) url += CyneTraStrings.NoCacheRandomString();
            return url;
        }

        /// <summary>
        /// On the first call with a request URL, sets the click script of the button
        /// to navigate to the details link built from the local path of the request.
        /// </summary>
        /// <param name="r"></param>
        public override void IndexB(OzHttpRequestParams r)
        {
            // Without a request URL the button is left unchanged, and the script is attempted
            // again on the next call.
            if (flag == null && r.Context != null && r.Context.Request != null && r.Context.Request.Url != null)
            {
                // Add hypertext to button
                var formLink = CreateLink(r.Context.Request.Url.LocalPath);
                if (this.JS != null)
                {
                    // JavaScriptStringEncode escapes quotes and backslashes so the link cannot
                    // close the single-quoted script string.
                    this.JS.Script.OnClick.Function.Custom = "window.location.href='" + HttpUtility.JavaScriptStringEncode(formLink) + "'";
                    this.JS.Script.OnClick.Function.IsStopPropagation = true;
                    this.JS.Script.OnClick.Function.SendDefault = false;
                    _url = null;
                    // Prevents a second build, which would otherwise run after _url has been
                    // cleared.
                    flag = true;
                }
            }
            base.IndexB(r);
        }

        /// <summary>
        /// Creates the link.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <returns></returns>
        protected virtual string CreateLink(string prefix)
        {
            // A prefix of "/panel" and a _url of "p1" give "/panel?a=p1".
            return prefix + "?a=" + _url;
        }

        /// <summary>
        /// Gets the URL with the specified path .
        /// </summary>
        /// <param name="r">The Request param.</param>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public static string GetUrl(OzHttpRequestParams r, string url)
        {
            string proto;
            // When the raw URL starts with the URL-encoded control panel app name, the link is
            // rooted at the connection host's app name. Otherwise it is rooted at the current
            // local path.
            if (r.Context.Request.RawUrl.StartsWith("/" + CyneTraStrings.UrlEncode(OzAppControlPanel.Instance.AppName)))
            {
                proto = OzAppConnectionHost.Instance.AppName;
            }
            else
            {
                proto = r.Context.Request.Url.LocalPath;
            }
            // Forces a leading and a trailing slash: "app" becomes "/app/", and the result is
            // "/app/?a=" followed by url and the no-cache suffix.
            if (!proto.EndsWith("/")) proto += "/";
            if (!proto.StartsWith("/")) proto = "/" + proto;
            return proto + "?a=" + url + CyneTraStrings.NoCacheRandomString();
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <param name="ozgsn">The OZGSN.</param>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public static string GetUrl(OzGSN ozgsn, string url)
        {
            string link = ozgsn.RecursivePrefixBuild();
            link = OzHttpUtility.UrlEncode(link);
            string href;
            // An empty prefix gives "/?a=" followed by url. Otherwise the result is "/" + encoded
            // prefix + "/?a=" + url. No no-cache suffix is added here.
            if (string.IsNullOrEmpty(link))
            {
                href = "/?a=" + url;
            }
            else
            {
                href = "/" + link + "/?a=" + url;
            }
            return href;
        }

        /// <summary>
        /// Sets the URL.
        /// </summary>
        /// <param name="link">The link.</param>
        protected override void SetUrl(string link)
        {
        }
    }
}
