/*
 * Redirects requests for the site root, "/ozeki", "/ozeki/" and any path starting with
 * "/index.php" to the PHP front page under "/ozeki", and declines every other URL. One shared
 * instance is created lazily.
 */
namespace Ozeki
{

    public class OzHttpRequestFilterChatHome : OzHttpRequestFilter
    {
        public override string Name => "ChatHome";

        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            // Returning false leaves the request to the next filter; the match is exact, so
            // "/ozeki/x" is declined here.
            if (context.Request.RawUrl != "/" && context.Request.RawUrl != "/ozeki" && context.Request.RawUrl != "/ozeki/" && !context.Request.RawUrl.StartsWith("/index.php")) return false;

            if (context.Request.RawUrl.StartsWith("/index.php"))
            {
                // The whole raw URL, query included, is kept, so "/index.php?a=1" is sent to
                // "/ozeki/index.php?a=1".
                context.Response.Redirect("/ozeki" + context.Request.RawUrl);
            }
            else
            {
                context.Response.Redirect("/ozeki/index.php");
            }
            context.Response.Close();
            // True marks the request as answered once the redirect response is closed.
            return true;
        }

        #region Static

        static object snyc = new object();
        private static readonly object _sync = new object();
        private static OzHttpRequestFilterChatHome _instance;

        public static OzHttpRequestFilterChatHome Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzHttpRequestFilterChatHome();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion
    }
}
