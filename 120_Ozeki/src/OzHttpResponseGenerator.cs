using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Ozeki
{
    /// <summary>
    /// Serves the pages of the site map: finds the browser's session, the page named by the "a"
    /// parameter (after the redirections), lets its layout render it and writes the HTML; Ajax
    /// requests get the changed components and pending scripts as JSON. Visitors not logged in
    /// reach only the pages open to guests and get the login page in place of the others.
    /// </summary>
    public class OzHttpResponseGenerator : OzHttpRequestFilter
    {
        public const string PageParameter = "a";

        /// <summary>
        /// The layout of pages that have none of their own.
        /// </summary>
        public OzGPLBase DefaultLayout { get; set; }

        public delegate OzHttpRedirectionEntry RedirectionHandler(string pageName, OzHttpRequestParamsBasic request);

        private readonly ConcurrentDictionary<string, OzHttpRedirectionEntry> _redirections = new ConcurrentDictionary<string, OzHttpRedirectionEntry>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, RedirectionHandler> _redirectionHandlers = new ConcurrentDictionary<string, RedirectionHandler>(StringComparer.OrdinalIgnoreCase);

        public OzHttpResponseGenerator(OzGPLBase layout)
        {
            DefaultLayout = layout;
        }

        public override string Name
        {
            get { return "Web GUI"; }
        }

        #region Redirections

        public void Redirect(string from, string to, OzHttpRedirectType type = OzHttpRedirectType.Default)
        {
            _redirections[trimPath(from)] = new OzHttpRedirectionEntry(to, type);
        }

        public void Redirect(string from, RedirectionHandler handler)
        {
            _redirectionHandlers[trimPath(from)] = handler;
        }

        public void RemoveRedirection(string from)
        {
            _redirections.TryRemove(trimPath(from), out _);
            _redirectionHandlers.TryRemove(trimPath(from), out _);
        }

        private static string trimPath(string path)
        {
            return (path ?? "").Trim('/');
        }

        private OzHttpRedirectionEntry findRedirection(string pageName, OzHttpRequestParamsBasic request)
        {
            string key = trimPath(pageName);
            if (_redirectionHandlers.TryGetValue(key, out var handler))
            {
                var entry = handler(pageName, request);
                if (entry != null)
                    return entry;
            }
            return _redirections.TryGetValue(key, out var fixedEntry) ? fixedEntry : null;
        }

        #endregion

        #region Request

        /// <summary>
        /// The GUI answers "/" and paths without a file extension; files are left to other
        /// filters.
        /// </summary>
        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            string path = context.Request.Url?.AbsolutePath ?? "/";
            if (Path.HasExtension(path))
                return false;

            Dictionary<string, string> parameters = ReadParameters(context.Request);
            OzHttpSession session = OzHttpSessionManager.Instance.FindOrCreateSession(context);

            string pageName = pageNameOf(path, parameters);
            var resp = new OzHttpResp();
            parameters.TryGetValue("id", out string gpcID);
            var r = new OzHttpRequestParams(context, null, session, parameters, resp, gpcID);
            r.LogSource = LogSource;

            session.Touch(r.DownloadMode == OzHttpDownloadMode.PageDownload || parameters.ContainsKey("ca"));

            // Redirections are keyed by the application folder and the page, e.g. "Home" at the root.
            string folder = trimPath(path);
            var redirection = findRedirection(folder == pageName ? pageName : folder + "/" + pageName, r);
            if (redirection != null && !string.Equals(trimPath(redirection.Target), trimPath(pageName), StringComparison.OrdinalIgnoreCase))
            {
                if (redirection.Type == OzHttpRedirectType.Height404)
                {
                    pageName = redirection.Target;
                }
                else
                {
                    string target = redirection.Target.StartsWith("/") || redirection.Target.Contains("://") ? redirection.Target : "/?a=" + Uri.EscapeDataString(redirection.Target);
                    sendRedirect(context, target, redirection.Type == OzHttpRedirectType.HRT_301 ? 301 : 302);
                    return true;
                }
            }

            OzGSN gsn = findPage(r, pageName);
            if (gsn == null)
            {
                pageName = OzSiteMap.PageName_404;
                gsn = findPage(r, pageName);
            }

            // A visitor who may not see the page gets the login page in its place, so the
            // browser shows the requested page once logged in.
            if (gsn != null && !isAllowed(gsn, session))
            {
                pageName = OzSiteMap.PageName_Login;
                gsn = r.DownloadMode == OzHttpDownloadMode.PageDownload ? findPage(r, pageName) : null;
                if (gsn != null && !isAllowed(gsn, session))
                    gsn = null;
            }

            if (gsn == null)
            {
                sendText(context, 404, "text/plain", "Not found");
                return true;
            }

            r.RequestParamList[OzHttpRequestParamsBasic.PageName] = pageName;
            if (r.DownloadMode == OzHttpDownloadMode.PageDownload)
                sendPage(context, gsn, r);
            else
                sendAjax(context, gsn, r);
            return true;
        }

        private static string pageNameOf(string path, Dictionary<string, string> parameters)
        {
            if (parameters.TryGetValue(PageParameter, out string page) && !string.IsNullOrEmpty(page))
                return page;
            string trimmed = trimPath(path);
            return string.IsNullOrEmpty(trimmed) ? OzSiteMap.PageName_Home : trimmed;
        }

        private static OzGSN findPage(OzHttpRequestParams r, string pageName)
        {
            var request = new OzGSNRequest(r, pageName);
            return OzSiteMap.Instance.FindPage(ref request);
        }

        /// <summary>
        /// Pages open to guests are shown to everybody; the others only to a logged-in user whose
        /// groups the site map admits there (OzGSN.CanView, as the menus ask). A page whose
        /// visibility names its audience is shown to that audience alone.
        /// </summary>
        private static bool isAllowed(OzGSN gsn, OzHttpSession session)
        {
            if (gsn.Visibility.NamesAudience())
                return gsn.Visibility.Admits(session.UserID);
            if (gsn.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupGuests.ID))
                return true;
            return gsn.CanView(session.UserID);
        }

        /// <summary>
        /// The query string and, for form posts, the body.
        /// </summary>
        public static Dictionary<string, string> ReadParameters(IOzHttpListenerRequest request)
        {
            var result = new Dictionary<string, string>();
            var query = request.QueryString;
            if (query != null)
            {
                foreach (string key in query.AllKeys)
                    if (key != null && !result.ContainsKey(key))
                        result[key] = query[key];
            }

            if (request.HasEntityBody && (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                using (var reader = new StreamReader(request.InputStreamCopy, request.ContentEncoding ?? Encoding.UTF8))
                {
                    var form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                    foreach (string key in form.AllKeys)
                        if (key != null)
                            result[key] = form[key];
                }
            }
            return result;
        }

        #endregion

        #region Response

        private void sendPage(IOzHttpListenerContext context, OzGSN gsn, OzHttpRequestParams r)
        {
            OzGPLBase layout = gsn.PageLayout ?? DefaultLayout;
            OzHttpRespPage page = layout.Index(gsn, r);
            if (context.Response.IsClosed)
                return;
            sendText(context, 200, "text/html; charset=utf-8", toDocument(page, r));
        }

        /// <summary>
        /// What every document links: the browser side of the GUI (events, polling, replies) and
        /// the base style sheet.
        /// </summary>
        public static readonly OzHtmlHead[] DocumentHeads = { new OzHtmlHead_CSS("DefaultLayout.css"), new OzHtmlHead_Script("WebGui.js") };

        /// <summary>
        /// A layout that gives back a whole document is sent as it is; a body gets the document
        /// around it with the head elements and onload scripts collected during rendering.
        /// </summary>
        private static string toDocument(OzHttpRespPage page, OzHttpRequestParams r)
        {
            string body = page?.Body ?? "";
            string start = body.TrimStart();
            if (start.StartsWith("<!DOCTYPE", StringComparison.OrdinalIgnoreCase) || start.StartsWith("<html", StringComparison.OrdinalIgnoreCase))
                return body;

            var heads = new List<OzHtmlHead>(DocumentHeads);
            heads.AddRange(r.Response.GetHeads().Where(h => !heads.Contains(h)));
            if (page != null)
                heads.AddRange(page.Heads.Where(h => !heads.Contains(h)));

            var scripts = new List<string>();
            scripts.AddRange(r.OnLoads);
            if (page != null)
                scripts.AddRange(page.OnLoads);
            scripts.AddRange(r.Response.GetAjaxUpdateItems().Where(x => x.Type == AjaxMessageType.Execute).OrderBy(x => x.Index).Select(x => x.Data));
            scripts.AddRange(r.Session.TakeExecutes(r.BrowserTabID));

            var sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendLine("<meta charset=\"utf-8\"/>");
            sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\"/>");
            sb.AppendLine("<title>" + WebUtility.HtmlEncode(page?.Title ?? r.RequestParamList[OzHttpRequestParamsBasic.PageName]) + "</title>");
            foreach (var head in heads)
                sb.AppendLine(head.ToString());
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            sb.AppendLine(body);
            if (scripts.Count > 0)
            {
                sb.AppendLine("<script>");
                sb.AppendLine("window.addEventListener('load', function() {");
                // Each component's script runs on its own, so one that fails stops no other.
                foreach (var script in scripts)
                    sb.AppendLine("try { " + script + "\n} catch (e) { console.error(e); }");
                sb.AppendLine("});");
                sb.AppendLine("</script>");
            }
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
            return sb.ToString();
        }

        /// <summary>
        /// A client action goes to the component it names; the answer holds the components that
        /// changed since the browser saw them and the scripts waiting for it.
        /// </summary>
        private void sendAjax(IOzHttpListenerContext context, OzGSN gsn, OzHttpRequestParams r)
        {
            OzGPLBase layout = gsn.PageLayout ?? DefaultLayout;
            if (!string.IsNullOrEmpty(r.GPCID))
                layout.IndexAjax_UpdateRequestedByID(gsn, r);
            layout.IndexAjax_UpdateIfNecessary(gsn, r);
            // The components sent in this answer bring their head files and load scripts, as in a
            // whole page: the files are put into the page (once) before the scripts run.
            foreach (var head in r.Response.GetHeads())
                r.Response.ExecuteInCurrentResponse("OzGui.head(" + System.Text.Json.JsonSerializer.Serialize(head.ToString()) + ");");
            foreach (var script in r.OnLoads)
                r.Response.ExecuteInCurrentResponse(script);
            foreach (var script in r.Session.TakeExecutes(r.BrowserTabID))
                r.Response.ExecuteInCurrentResponse(script);
            if (context.Response.IsClosed)
                return;
            sendText(context, 200, "application/json; charset=utf-8", r.Response.ToJson());
        }

        private static void sendRedirect(IOzHttpListenerContext context, string location, int status)
        {
            context.Response.StatusCode = status;
            context.Response.AddHeader("Location", location);
            context.Response.Close();
        }

        public static void sendText(IOzHttpListenerContext context, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.AddHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            response.ContentLength64 = bytes.Length;
            if (!string.Equals(context.Request.HttpMethod, "HEAD", StringComparison.OrdinalIgnoreCase))
                response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        #endregion
    }
}
