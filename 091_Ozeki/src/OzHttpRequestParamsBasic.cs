/*
 * Holds the listener context, session and query parameters of one HTTP request, and derives its
 * download mode from the "mode" parameter when constructed. The three mode constants are the
 * recognised values of that parameter; any other value, or no value, counts as a page download.
 * TryGetParam and RequestParamList_AsString read the same dictionary that the constructor may have
 * changed.
 */
using System.Text;

namespace Ozeki
{
    public class OzHttpRequestParamsBasic
    {
        public const string PageDownload = "PageDownload";
        public const string AjaxUpdate = "AjaxUpdate";
        public const string Websocket = "Websocket";

        public const string PageName = "PageName";

        public IOzHttpListenerContext Context;

        public OzHttpSession Session;
        public Dictionary<string, string> RequestParamList;
        public OzHttpDownloadMode DownloadMode;
        public OzLogSource LogSource; //melyik logba kerüljön a kérés-válasz?

        public OzHttpRequestParamsBasic()
        {
        }

        public OzHttpRequestParamsBasic(IOzHttpListenerContext context, OzHttpSession session, Dictionary<string, string> requestParamList)
        {
            Context = context;
            Session = session;
            RequestParamList = requestParamList;
            DownloadMode = DetermineMode(requestParamList);
        }

        public bool TryGetParam(string name, out string value)
        {
            // A missing name yields false with value set to null rather than throwing.
            if (!RequestParamList.ContainsKey(name))
            {
                value = null;
                return false;
            }

            value = RequestParamList[name];
            return true;
        }

        public override string ToString()
        {
            return Context.Request.RawUrl;
        }

        private OzHttpDownloadMode DetermineMode(Dictionary<string, string> requestParamList)
        {
            if(!requestParamList.ContainsKey("mode"))
            {
                // The default is added into the caller's own dictionary, so after construction
                // "mode" is present and later readers see "PageDownload".
                requestParamList.Add("mode", OzHttpRequestParamsBasic.PageDownload);
            }
            // The comparison is exact and case-sensitive, so "ajaxupdate" falls through to
            // PageDownload.
            if(requestParamList["mode"] == OzHttpRequestParamsBasic.AjaxUpdate)
            {
                return OzHttpDownloadMode.AjaxUpdate;
            }
            if(requestParamList["mode"] == OzHttpRequestParamsBasic.Websocket)
            {
                return OzHttpDownloadMode.WebsocketUpdate;
            }

            return OzHttpDownloadMode.PageDownload;
        }

        public string RequestParamList_AsString()
        {
            if (RequestParamList == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            foreach (var item in RequestParamList)
            {
                // Each entry becomes one line written as the value, then "=", then the key.
                sb.AppendLine(item.Value + "=" + item.Key);
            }

            return sb.ToString();
        }
    }
}
