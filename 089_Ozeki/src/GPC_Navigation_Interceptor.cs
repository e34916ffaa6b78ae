/*
 * Lets a page intercept client navigation. An empty placeholder div is rendered, and on load the
 * client script registers an interceptor with the component ID and a regular expression. When the
 * browser reports an OnClick client action that carries an href, the href is wrapped in event
 * arguments and raised through OnNavigationRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class NavigationRequestEventArgs : OzAjaxUpdateArgs
    {
        public string Href { get; private set; }

        public NavigationRequestEventArgs(OzHttpRequestParams request, string href) : base(request)
        {
            this.Href = href;
        }
    }

    [OzA_Model(typeof(OzGPC_NavigationInterceptor_Model), "NavigationInterceptor")]
    public class OzGPC_NavigationInterceptor : OzGPC
    {
        public event EventHandler<NavigationRequestEventArgs> OnNavigationRequest;

        public OzGPC_NavigationInterceptor_Model Model { get { return base.Model as OzGPC_NavigationInterceptor_Model; } }

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>() {
                new OzHtmlHead_Script("NavigationInterceptor.js")
            };
        }

        /// <summary>
        /// Backed by the model; the setter is private, so the value is assigned only in the
        /// constructor.
        /// </summary>
        public string Regex { get { return Model.Regex; } private set { Model.Regex = value; } }

        public OzGPC_NavigationInterceptor(string regex)
        {
            this.Regex = regex;

            // Built after Regex is set because the load script embeds both the ID and the pattern
            // as single-quoted JavaScript arguments.
            this.OnLoad = "AddInterceptor('" + this.ID + "', '" + this.Regex + "');";
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Other client actions, and an OnClick without an href parameter, are ignored.
            if (request.RequestParamList["ca"] == "OnClick" && request.RequestParamList.ContainsKey("href"))
            {
                string href = request.RequestParamList["href"];

                CallOnNavigationRequest(request, href);
            }
        }

        private void CallOnNavigationRequest(OzHttpRequestParams request, string href)
        {
            // The callback logs the message of any exception passed to it, at Information level.
            OnNavigationRequest.Raise(this, new NavigationRequestEventArgs(request, href), (ex) => OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Information, "Error occured during OnNavigationRequest event: " + ex.Message));
        }
    }

    public class OzGPC_NavigationInterceptor_Model : OzGPC_Model
    {
        public string Regex { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            // Only an empty div carrying the component ID is rendered; the page content comes from
            // the client script.
            sb.Append("<div id=\"").Append(this.ID).Append("\"></div>");
            return sb.ToString();
        }
    }
}
