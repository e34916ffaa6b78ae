/*
 * A Refresh button tied to one domain. A click empties the whole chat DNS download cache, looks
 * the domain up again, and stops the click from propagating.
 */
namespace Ozeki
{
    public class OzGPC_DNS_RecordRefreshButton : OzGPC_Button
    {
        private string _domain;

        public OzGPC_DNS_RecordRefreshButton(string domain) : base("Refresh")
        {
            _domain = domain;
            JS.Script.OnClick.Function.IsStopPropagation = true;
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            OzChatDNSClient.Instance.ClearDNSDownloadCache();
            OzChatDNSClient.Instance.LookupDNSRecord(_domain, false);
            return OzEventPropagation.Kill;
        }
	}
}
