/*
 * Extends the parsed request data with what a page render needs: the response object, the GPCID
 * string, per-request style and onload collections, and timing values. Assigning BrowserTabID
 * immediately computes LastVisitTime, first from the session's per-tab cache and otherwise from
 * the request's "tick" parameter, which is then cached in the session. Of the constructors, only
 * the full one sets InitTime and BrowserTabID, and it does so after the base constructor has
 * stored Session and RequestParamList, which that lookup reads.
 */
namespace Ozeki
{
    public class OzHttpRequestParams : OzHttpRequestParamsBase
    {
        public bool ForceRefresh = false;

        public string GPCID;
        public OzHttpResp Response;

        public Dictionary<string, OzListStyle> Styles { get; set; }

        public List<string> OnLoads { get; set; }

        private string _browserTabID;

        public string BrowserTabID
        {
            get
            {
                return _browserTabID;
            }

            set
            {
                _browserTabID = value;
                GetLastVisitTime();
            }
        }

        public int LastVisitTime { get; private set; }

        public int? InitTime = null;

        private void GetLastVisitTime()
        {
            if (string.IsNullOrEmpty(BrowserTabID))
            {
                LastVisitTime = int.MinValue;
                return;
            }

            if (Session.LastVisitOfBrowserTabs.TryGetValue(BrowserTabID, out int lastVisit))
            {
                LastVisitTime = lastVisit;
                return;
            }

            // A missing or non-integer tick leaves LastVisitTime at its current value, which is 0
            // unless it was set earlier.
            if (!RequestParamList.TryGetValue("tick", out string tickValue))
            {
                return;
            }

            if (!int.TryParse(tickValue, out int lastVisitTime))
            {
                return;
            }
            LastVisitTime = lastVisitTime;

            // TryAdd keeps the first value for a tab: once tick "500" is stored, a later request
            // sending tick "900" for the same tab still gets 500 from the session.
            Session.LastVisitOfBrowserTabs.TryAdd(BrowserTabID, lastVisitTime);
        }

        public OzHttpRequestParams()
        {
            OnLoads = new List<string>();
            Styles = new Dictionary<string, OzListStyle>();
        }

        public OzHttpRequestParams(OzHttpResp resp)
        {
            Response = resp;
            OnLoads = new List<string>();
            Styles = new Dictionary<string, OzListStyle>();
        }

        public OzHttpRequestParams(IOzHttpListenerContext context, OzGPC caller, OzHttpSession session, Dictionary<string, string> requestParamList, OzHttpResp resp, string id)
            : base(context, caller, session, requestParamList)
        {
            Response = resp;

            GPCID = id;
            InitTime = Environment.TickCount;

            OnLoads = new List<string>();
            Styles =new Dictionary<string, OzListStyle>();

            if (RequestParamList.TryGetValue("browsertabid", out string? browserTabID))
            {
                BrowserTabID = browserTabID;
            }
        }
    }
}
