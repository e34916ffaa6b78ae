/*
 * Builds the chat server's control page as a navigation panel with two nodes: DNS control, and a
 * log viewer for DNS events. The DNS control node lists the configured Chat DNS servers and offers
 * two buttons. Their click handlers write into the _updateResponse label and the _downloadResponse
 * list, which are created while that node is built. Upload refreshes the domain controller and/or
 * relay DNS records, depending on what the server provides. Download queries every DNS server for
 * this domain and shows each reply.
 */
using System.Text;

namespace Ozeki
{
    public class Page_ChatServerControl : OzGPC_NavigationPanel
    {
        /// <summary>
        /// Filled by the upload handler with one line for each record kind that was updated.
        /// </summary>
        private OzGPC_Label _updateResponse;
        private OzGPC_List _downloadResponse;

        /// <summary>
        /// Chat server whose domain, log source and capabilities drive every action on the page; it
        /// is set in the constructor before any node is built.
        /// </summary>
        private OzSrvChat _srv;

        private OzGPC createUploadDNSRecordButton()
        {
            var downloadResult = new OzGPC_List();
            var uploadDNSButton = new OzGPC_Button("Upload DNS record");
            uploadDNSButton.AddClass("OzOrangeControlButton OzControlButton");
            uploadDNSButton.JS.OnClick += UploadDNS_OnClick;
            return uploadDNSButton;
        }

        private OzGPC createUploadDNSUpdateResult()
        {
            _updateResponse = new OzGPC_Label();
            return _updateResponse;
        }

        /// <summary>
        /// Runs both updates when the server provides both services, and each applied step adds an
        /// explanatory line ending in &lt;BR&gt;. If neither applies, the label is set to empty
        /// text.
        /// </summary>
        private void UploadDNS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzLogger.Log(_srv.LogSource, LogLevel.Trace, @"DNS upload requested on GUI");

            var result = new StringBuilder();

            if (_srv.ProvidesUserAuthentication)
            {
                const string s = "This domain provides user authentication services, so an update of the Domain controller service record is going to be performed.";
                result.Append(s+"<BR>");
                OzLogger.Log(_srv.LogSource, LogLevel.Trace, s);

                OzDomainController.GetInstance(_srv).UpdateDNS();
            }
            if (_srv.ProvidesConnectionSetup)
            {
                const string s = "This domain provides connection setup services, so an update of the Relay service record is performed.";
                OzLogger.Log(_srv.LogSource, LogLevel.Trace, s);
                result.Append(s + "<BR>");
                OzRelayController.Instance.UpdateDNS(_srv, true);
            }
            _updateResponse.Text = result.ToString();
            _updateResponse.Refresh();
        }

        private OzGPC createDownloadDNSRecordButton()
        {
            var downloadDNSButton = new OzGPC_Button("Download DNS record");
            downloadDNSButton.AddClass("OzBlueControlButton OzControlButton");
            downloadDNSButton.JS.OnClick += DownloadDNS_OnClick;
            return downloadDNSButton;
        }

        private OzGPC createDownloadDNSResult()
        {
            _downloadResponse = new OzGPC_List();
            _downloadResponse.CSS.Box.Width = "100%";
            _downloadResponse.CSS.Box.Height = "100%";
            _downloadResponse.CSSUpdate();
            return _downloadResponse;
        }

        /// <summary>
        /// Clears earlier results, queries every configured server in turn while handling the
        /// click, and refreshes the list once after all servers are done.
        /// </summary>
        private void DownloadDNS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzLogger.Log(_srv.LogSource, LogLevel.Trace, @"DNS download requested on GUI");

            _downloadResponse.Clear(false);

            foreach (var dnsServer in OzChatDNSServerManager.Instance.DnsServerList())
            {
                AppendDomainDownloadResult(dnsServer);
            }

            _downloadResponse.Refresh();
        }

        /// <summary>
        /// Appends a bold caption and a link to the query URL that opens in a new tab. It then adds
        /// either the reply in a text area or a red label with the raw error text. A failure
        /// returns from this block only, so the remaining servers are still queried.
        /// </summary>
        private void AppendDomainDownloadResult(string server)
        {
            var domain = _srv.Domain;

            var queryUrl = OzChatDNSClient.CreateDNSQueryURL(server, domain);
            var l1 = _downloadResponse.Add_Label("Downloading from:");
            l1.CSS.Text.FontWeight = OzFontWeight.Bold;
            l1.CSSUpdate();

            var hyperlink = new OzGPC_Hyperlink(queryUrl);
            hyperlink.Target = OzTargetPage._blank;
            _downloadResponse.Add(hyperlink);

            OzLogger.Log(_srv.LogSource, LogLevel.Trace, @"Downloading DNS record from " + queryUrl);
            string r, raw;
            if (!OzHttpClient.HttpGET(queryUrl, out r, out raw))
            {
                var l2 = _downloadResponse.Add_Label("Error. Could not download information from the DNS server. "+raw);
                l2.CSS.Color.ColorStr = "red";
                l2.CSSUpdate();
                return;
            }
            var textArea = new OzGPC_TextArea(string.Empty, r, "", 10, 35, 340, true);
            textArea.CSS.Box.Width = "100%";
            textArea.CSS.Box.Height = "100%";
            textArea.CSS.Box.MaxWidth = "initial";
            textArea.CSSUpdate();
            _downloadResponse.Add(textArea);
            OzLogger.Log(_srv.LogSource, LogLevel.Trace, "DNS: ", r);
        }

        /// <summary>
        /// Layout order: domain title, DNS server list, button row, upload result label, download
        /// result list. Building the two result controls here is what sets the fields the click
        /// handlers write to.
        /// </summary>
        private OzGPC dnsControl()
        {
            var list = new OzGPC_List();
            list.CSS.Box.Width = "100%";
            list.CSS.Box.Height = "100%";
            list.CSSUpdate();

            list.Add_Title(_srv.Domain);

            list.Add(createDNSServerList());

            var downloadDNSButton = new OzGPC_List();
            downloadDNSButton.Orientation = OzListItemType.Horizontal;
            downloadDNSButton.ItemDistance = "10px";
            downloadDNSButton.Add(createDownloadDNSRecordButton());
            downloadDNSButton.Add(createUploadDNSRecordButton());

            list.Add(downloadDNSButton);
            list.Add(createUploadDNSUpdateResult());
            list.Add(createDownloadDNSResult());
            return list;
        }

        private OzGPC createDNSServerList()
        {
            var list = new OzGPC_List();
            list.Add_Label("This chat node uses the following Chat DNS servers");
            foreach (var d in OzChatDNSServerManager.Instance.DnsServerList())
            {
                list.Add_Label("DNS server: " + d);
            }
            return list;
        }

        /// <summary>
        /// Uses a client-side content store. _srv must be assigned before the nodes are built,
        /// because dnsControl reads its Domain.
        /// </summary>
        public Page_ChatServerControl(OzSrvChat srv)
            : base(OzContentStoreMode.ClientSide)
        {
            _srv = srv;
            createNode_DNS();
            createNode_DomainEvents();
        }

        private void createNode_DNS()
        {
            const string nodeName = @"DNS control";
            OzGPC nodeContent = dnsControl();
            var node = new OzGPC_NavigationPanelNode(nodeName, nodeContent);
            AddNode(node);
        }

        /// <summary>
        /// Shows the log of the DNS client's LogSource, not the chat server's own log.
        /// </summary>
        private void createNode_DomainEvents()
        {
            const string nodeName = @"DNS events";
            var gpc = new OzGPC_Logviewer(OzChatDNSClient.Instance.M.LogSource);
            var node = new OzGPC_NavigationPanelNode(nodeName, gpc);
            AddNode(node);
        }
    }
}
