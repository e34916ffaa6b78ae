/*
 * Home page of the Security app: a navigation panel with nodes for creating certificates,
 * verifying them, an installer download, RSA key export, .pfx conversion and Windows help. The
 * constructor adds the nodes in that order. The installer node is skipped under Xamarin, and the
 * key export and help nodes are added only on Windows. On each request IndexB rebuilds the
 * installer link text from the scheme and authority of the referring URL, so it shows the host the
 * browser used. Dispose releases that link before the base panel.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_Cert : OzGPC_NavigationPanel
    {
        /// <summary>
        /// Appends CertInstaller.css to the base head elements. The installer table carries its
        /// CertInstallerTable class.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var heads = base.HeadElements();

            heads.Add(new OzHtmlHead_CSS("CertInstaller.css"));

            return heads;
        }

        /// <summary>
        /// Link to the installer file, still null when createInstallerNode returned early. IndexB
        /// updates its text and Dispose releases it.
        /// </summary>
        OzGPC_Hyperlink _downloadLink;
        /// <summary>
        /// Last absolute URL shown in the link. IndexB keeps it so the label is replaced only when
        /// the address changes.
        /// </summary>
        string _downloadURL = null;
        /// <summary>
        /// Site-relative path of the installer. It is the link target and is appended to the
        /// referrer's host in IndexB.
        /// </summary>
        const string RelativeFilePath = "/OzekiCertInstaller.exe";


        public Page_Cert() : base(OzContentStoreMode.ClientSide)
        {
            createavailableCertsNode();
            createVerifyNode();
            createInstallerNode();
            createKeyPairExportNode();
            createConvertNode();
            createHelpNode();
        }

        void createavailableCertsNode()
        {
            OzGPC_NavigationPanelNode node3 = new OzGPC_NavigationPanelNode("Create", new Page_Certificates());
            AddNode(node3);
        }

        void createVerifyNode()
        {
            OzGPC_TabControl tabsVerify = new OzGPC_TabControl();
            tabsVerify.CSS.Box.Width = "100%";
            tabsVerify.TabStyle = OzGPC_TabControl.TabControlStyle.Fullpage;
            tabsVerify.AddTab("Check signature", new OzGPC_RSAVerifyCert());
            tabsVerify.AddTab("Test HTTPS", new OzGPC_HTTPSServerTest());
            tabsVerify.CSSUpdate();

            OzGPC_NavigationPanelNode nodeVerify = new OzGPC_NavigationPanelNode("Verify", tabsVerify);
            AddNode(nodeVerify);
        }

        void createInstallerNode()
        {
            if (CyneTraWindows.IsRunningOnXamarin())
            {
                return;
            }

            _downloadLink = new OzGPC_Hyperlink(RelativeFilePath);

            // Flex 1 lets the tab control grow into the free space of the panel.
            OzGPC_TabControl installerTabs = new OzGPC_TabControl(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Fullpage);
            installerTabs.CSS.Box.Flex = "1";
            installerTabs.CSSUpdate();

            OzGPC_List installerTab = new OzGPC_List();
            OzGPC_SectionTitle title = new OzGPC_SectionTitle("HTTPS Certificate Installer", "An SSL Certificate is a text file with encrypted data that you install on your server so that you can secure / encrypt sensitive communications between your site and your customers. It binds a cryptographic key to your website. When installed on a webbrowser, it activates the padlock and the https protocol to allow secure connection from your web server to the browser client.");
            installerTab.Add(title);

            // Each caption and value pair is added as two items followed by AddRow. The final File
            // Size pair has no AddRow after it.
            OzGPC_Table installerTt = new OzGPC_Table();
            installerTt.AddClass("CertInstallerTable");

            installerTt.AddItem(new OzGPC_Label("Program name:"));
            installerTt.AddItem(new OzGPC_Label("Ozeki Certificate Installer"));
            installerTt.AddRow();

            installerTt.AddItem(new OzGPC_Label("Program version:"));
            installerTt.AddItem(new OzGPC_Label("v1.0.0."));
            installerTt.AddRow();

            installerTt.AddItem(new OzGPC_Label("Download URL:"));
            installerTt.AddItem(_downloadLink);
            installerTt.AddRow();

            installerTt.AddItem(new OzGPC_Label("File Size:"));
            installerTt.AddItem(new OzGPC_Label("15 Kb"));

            installerTab.Add(installerTt);
            installerTabs.AddTab("Certificate Installer", installerTab);
            OzGPC_NavigationPanelNode nodeInstaller = new OzGPC_NavigationPanelNode("Installer", installerTabs);
            AddNode(nodeInstaller);
        }

        void createHelpNode()
        {
            if (!CyneTraWindows.IsRunningOnWindows())
            {
                return;
            }

            OzGPC_NavigationPanelNode nodeHelp = new OzGPC_NavigationPanelNode("Help", new OzGPC_CertHelp());
            AddNode(nodeHelp);
        }

        void createKeyPairExportNode()
        {
            if (!CyneTraWindows.IsRunningOnWindows())
            {
                return;
            }

            OzGPC_NavigationPanelNode nodeKeyPairs = new OzGPC_NavigationPanelNode("RSA keys", new OzGPC_CertExportKeyPair());
            AddNode(nodeKeyPairs);
        }

        void createConvertNode()
        {
            OzGPC_NavigationPanelNode node3 = new OzGPC_NavigationPanelNode("Convert", new OzGPC_CertificateConvert());
            AddNode(node3);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            try
            {
                string newURL = r.Context.Request.UrlReferrer.Scheme + "://" + r.Context.Request.UrlReferrer.Authority + RelativeFilePath;

                if (_downloadURL != newURL && _downloadLink != null)
                {
                    _downloadURL = newURL;
                    _downloadLink.Content = new OzGPC_Label(_downloadURL);
                }
            }
            catch
            {

            }

            base.IndexB(r);
        }

        /// <summary>
        /// Checks IsDisposed again inside SYNC, so a second caller returns once the first has
        /// finished. The download link is released before base.Dispose handles the remaining nodes.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_downloadLink != null)
                {
                    _downloadLink.Dispose();
                    _downloadLink = null;
                }

                base.Dispose();
            }
        }
    }
}
