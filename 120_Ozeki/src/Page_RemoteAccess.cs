/*
 * Shows how to reach this interface remotely: a URL built from the HTTPS prefix and the default
 * IP, a QR code for it when not running on Android or iOS, a link to create a user, and a tips
 * box. The constructor subscribes to the singleton OzNetworkInfo address and availability events,
 * and each event rebuilds the whole content so the URL stays current. Dispose removes those
 * subscriptions. On non-local HTTPS requests, IndexB fills the tips box's _certContainer with a
 * download link for the issuer certificate, once per content build.
 */
using Ozeki.Ozbase.Essence;
using Ozeki.UI;
using Ozeki.Ozbase.GPC;
using System.Collections.Generic;
using System.IO;
using Ozeki.UI.Gui;

namespace Ozeki
{
    [OzA_Icon(ResIconSource.OzGPC_RemoteAccessPage_icon)]
    [OzA_NiceTypeName("Remote Access")]
    [OzA_Description("Access interface from your mobile")]
    public class Page_RemoteAccess : OzGPC_Container
    {
        /// <summary>
        /// Lives inside the tips box; it is recreated by every GoodToKnow call and stays empty
        /// until IndexB fills it.
        /// </summary>
        private OzGPC_Container _certContainer;

        public Page_RemoteAccess()
        {
            // These subscriptions on a singleton must be removed in Dispose, or the singleton
            // keeps calling into this page.
            OzNetworkInfo.Instance.OnNetworkAddressChanged += OzNetworkInfo_OnNetworkAddressChanged;
            OzNetworkInfo.Instance.OnNetworkAvailabilityChanged += OzNetworkInfo_OnNetworkAvailabilityChanged;
            Content = Init();
        }

        /// <summary>
        /// Disposes the old content first, then builds new content; Init replaces _certContainer
        /// with a fresh, empty one, so the certificate link is added again on the next qualifying
        /// request.
        /// </summary>
        private void ReInit()
        {
            Content?.Dispose();
            Content = Init();
            Refresh();
        }

        private OzGPC_List Init()
        {
            OzGPC_List list = new OzGPC_List();
            list.CSS.Box.AlignItems = BoxAlignItems.Center;
            list.CSS.Text.FontSize = "125%";
            list.CSS.Text.LineHeight = "150%";
            list.CSS.Box.Width = styleValue.HundredPercent;
            list.CSSUpdate();

            OzGPC_Label labelTitle = new OzGPC_Label("Remote Access");
            labelTitle.Class = "title";

            OzGPC_Image imgMobile = new OzGPC_Image("OzRemoteImage.svg");
            imgMobile.Class = "image";

            OzGPC_Label labelTip1 = new OzGPC_Label("You can access this user interface from your mobile phone, tablet or laptop over the net.");

            list.Add<OzGPC_Label>(labelTitle);
            list.Add<OzGPC_Image>(imgMobile);
            list.Add<OzGPC_Label>(labelTip1);

            OzGPC_List urlRow = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            urlRow.CSS.Box.Display = BoxDisplay.Block;
            urlRow.CSSUpdate();

            OzHttpPrefix httpsPrefix = OzWebserverGui.Instance.Conf_WebServer.GetHttpsServerPrefix();

            string strLink = (httpsPrefix.Protocol.ToString().ToLower() + @"://" + OzNetworkInfo.Instance.DefaultIP?.ToString() + ":" + httpsPrefix.Port.ToString());

            OzGPC_Hyperlink link = new OzGPC_Hyperlink(strLink);

            urlRow.Add<OzGPC_Label>(new OzGPC_Label("URL:"));
            urlRow.Add<OzGPC_Hyperlink>(link);

            list.Add<OzGPC_List>(urlRow);

            // The QR image is added only off Android and iOS and only when a QR handler instance
            // exists.
            if (!CyneTraWindows.IsRunningOnAndroid() && !CyneTraWindows.IsRunningOniOS() && OzQRImageHandler.Instance != null)
            {
                OzGPC_Image qrImage = OzQRImageHandler.Instance.GetQRImage(strLink);
                qrImage.CSS.Box.Width = "200px";
                qrImage.CSS.Box.Height = "200px";
                qrImage.CSSUpdate();

                list.Add<OzGPC_Image>(qrImage);
            }

            OzGPC_OpenNewForm reAccess = new OzGPC_OpenNewForm(typeof(OzUser), OzAppControlPanel.FullUsersPageUrl, "Click here to create a remote access user account.");
            list.Add<OzGPC_OpenNewForm>(reAccess);

            list.Add<OzGPC_GroupBox>(GoodToKnow());

            return list;
        }

        private void OzNetworkInfo_OnNetworkAvailabilityChanged(object sender, System.EventArgs e)
        {
            ReInit();
        }

        private void OzNetworkInfo_OnNetworkAddressChanged(object sender, OzEventArgs<string> e)
        {
            ReInit();
        }

        /// <summary>
        /// Has a side effect: it assigns a new _certContainer on every call, and only the newest
        /// one is filled by IndexB and disposed in Dispose.
        /// </summary>
        public OzGPC_GroupBox GoodToKnow()
        {
            OzGPC_GroupBox grp = new ("Tips for remote access", null);
            grp.Info = OzGPC_GroupBox.GroupBoxInfo.Info;
            grp.Class = "goodToKnow";

            OzGPC_List list = new OzGPC_List();
            list.Add<OzGPC_Label>(new OzGPC_Label(@"To access this user interface remotely, your firewall needs to be 
                configured in a way to allow incoming connections. Another important issue, is that
                the computer/mobile phone providing this user interface needs to be on the same network or on the Internet
                in order to be able to access it."));

            _certContainer = new OzGPC_Container();

            list.Add<OzGPC_Container>(_certContainer);

            grp.Content = list;
            
            return grp;
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS(ResCSS.RemoteAccessPage_css));
            return list;
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }

            lock (SYNC)
            {
                if (IsDisposed) { return; }

                // Unsubscribing under the lock ensures that no later network event calls ReInit on
                // a disposed page.
                OzNetworkInfo.Instance.OnNetworkAddressChanged -= OzNetworkInfo_OnNetworkAddressChanged;
                OzNetworkInfo.Instance.OnNetworkAvailabilityChanged -= OzNetworkInfo_OnNetworkAvailabilityChanged;

                if (_certContainer != null)
                {
                    _certContainer.Dispose();
                    _certContainer = null;
                }

                base.Dispose();
            }
        }
        public override void IndexB(OzHttpRequestParams r)
        {
            // The link is built only for a remote HTTPS request and only while the container is
            // still empty, so repeated page loads do not rebuild it.
            if (!r.Context.Request.IsLocal && r.Context.Request.IsSecureConnection && _certContainer.Content == null)
            {
                CreateCerDownloadLink();
            }
            base.IndexB(r);
        }

        private void CreateCerDownloadLink()
        {
            bool isConfigManagerEnabled;
            // Reads the web server configuration; only a certificate of type OzCertificateSigned
            // leads to a link.
            OzConf_WebServer conf = OzConfigManager.Instance
                .Select<OzConf_WebServer>("Webserver config", out isConfigManagerEnabled);

            var certificateSigned = conf.Certificate as OzCertificateSigned;

            if (certificateSigned != null)
            {
                string relativePath = certificateSigned.Issuer.CerRelativePath;
                // The relative path is resolved against the process's current directory; if no
                // file exists there, no link is shown.
                if (File.Exists(relativePath))
                {
                    OzGPC_Hyperlink link = OzGPC_Downloadlink.GetLink(relativePath);
                    OzGPC_Label label = new OzGPC_Label("Please download and install the following certificate for HTTPS into Trusted Root Certification Authorities store: "
                            + link.GetHTML(null), OzGPC_Label.ContentMode.Html);
                    
                    // Any earlier label is disposed before it is replaced.
                    if (_certContainer.Content != null)
                    {
                        _certContainer.Content.Dispose();
                        _certContainer.Content = null;
                    }
                    
                    _certContainer.Content = label;
                    // The link's HTML has already been copied into the label text, so the link
                    // object itself is no longer needed.
                    link.Dispose();
                    link = null;
                }
            }
        }
    }
}
