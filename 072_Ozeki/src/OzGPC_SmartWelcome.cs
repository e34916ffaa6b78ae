/*
 * Admin panel for the chat (IM) server. On each page request it checks whether an OzSrvChat
 * service is registered with OzSrvManager. If none is, it shows a welcome text with a setup
 * button; otherwise it shows a tab control with the service's settings form and a status table.
 * The setup button registers a new OzSrvChat without starting it, then swaps in the settings form
 * and refreshes. Child controls are built lazily by properties that cache them in backing fields.
 * Dispose releases the install view, settings form and tab control under SYNC.
 */
using System;
using System.Linq;
using Ozeki.Gui;
using Ozeki.Ext.P2P.ShareConnection;

using System.Linq;
using Ozeki.Common;
using Ozeki.Ext.P2P;

using System.Linq;
using Ozeki.Ext.P2P.ShareConnection;
using Ozeki.Ext.P2P.Server.Messages;
using Ozeki.Ext.P2P.Transport;

namespace Ozeki
{
    [OzA_NiceTypeName("Server")]
    [OzA_Description("Setup your Instnat Messaging (IM) server")]
    [OzA_Icon("PC_top_menu.svg")]
    public class OzGPC_SmartWelcome : OzGPC_Container
    {
        /// <summary>
        /// Also used by Page_ChatServer_Advanced as the icon of its Settings node.
        /// </summary>
        public const string Setup_icon = "OzGPC_SmartWelcome_Cog.svg";

        public const string Server_TypeIcon_Mini = "PC_top_menu.svg";
    
        /// <summary>
        /// Cached settings form: filled on first read of configForm and cleared by FormDispose.
        /// </summary>
        OzGPC _configForm;

        /// <summary>
        /// Cached tab control: filled on first read of configTabs and cleared by TabsDispose.
        /// </summary>
        OzGPC _configTabs;
        /// <summary>
        /// Set by createDnsUpdateForm and kept so DNSUpdateDispose can detach JS_OnClick1 before
        /// disposing it.
        /// </summary>
        OzGPC_Button DNSUpdateButton;
        OzGPC _dnsUpdate;
        /// <summary>
        /// Setup button from createWelcomeMessageAndInstallButton; ButtonDispose needs this
        /// reference to detach JS_OnClick.
        /// </summary>
        OzGPC_Button button;
        
        OzGPC _installButton;

        public OzGPC_SmartWelcome()
        {
   
        }

        /// <summary>
        /// The view is chosen again on every request, so a chat service added since the last
        /// request switches the panel to the tabs. Content is set before base.IndexB so the base
        /// pass works with the view that matches the current install state.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (isP2PServiceInstalled())
            {
                this.Content = configTabs;
            }
            else
            {
                this.Content = installButton;
            }

            base.IndexB(r);
        }


        /// <summary>
        /// True if at least one registered service is an OzSrvChat.
        /// </summary>
        bool isP2PServiceInstalled()
        {
            return OzSrvManager.Instance.Select().Contains(x => x is OzSrvChat);
        }


        /// <summary>
        /// The check runs twice. The unlocked check skips the lock for a panel that is already
        /// disposed. The check inside the lock stops a thread that waited on SYNC from disposing a
        /// second time. Children are released before base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                ButtonDispose();
                FormDispose();
                TabsDispose();

                base.Dispose();
            }
        }

        /// <summary>
        /// Builds an admin form for the first OzSrvChat found. With no chat service registered it
        /// returns the cached welcome view instead, so callers always get a control.
        /// </summary>
        OzGPC createP2PServiceConfigForm() 
        {
            OzSrv service = OzSrvManager.Instance.FirstOrDefault(x => x is OzSrvChat);
     
            if (service != null) return OzGFormAdmin.Admin(service, "P2P service settings applied", "", "");
            return this.installButton;
        }

        /// <summary>
        /// If this is first read while no chat service exists, the cached value is the welcome
        /// view, and it stays cached until FormDispose runs.
        /// </summary>
        OzGPC configForm
        {
            get
            {
                return _configForm ?? (_configForm = createP2PServiceConfigForm());
            }

        }

        void FormDispose()
        {
            if (_configForm!= null)
            {
                _configForm.Dispose();
                _configForm = null;
            }
        }

        /// <summary>
        /// The Setup tab gets a newly built admin form, not the cached configForm. The Properties
        /// tab gets the status table.
        /// </summary>
        OzGPC createTabs()
        {
            OzGPC_TabControl tabs=new OzGPC_TabControl();
            tabs.AddTab("Setup", createP2PServiceConfigForm());
            tabs.AddTab("Properties", createDnsUpdateForm());
            return tabs;
        }

        OzGPC configTabs
        {
            get
            {
                return _configTabs ?? (_configTabs = createTabs());
            }
           
        }

        void TabsDispose()
        {
            if (_configTabs != null)
            {
                _configTabs.Dispose();
                _configTabs = null;
            }
        }


        /// <summary>
        /// Values are read once, when the table is built. The labels keep those values until the
        /// cached control is rebuilt. Each label pair is closed by AddRow to start the next row.
        /// </summary>
        OzGPC createDnsUpdateForm()
        {
            OzGPC_List list =new OzGPC_List();
            list.Add_Title("Chat Server Settings");

            OzGPC_Table table = new OzGPC_Table();
            table.AddItem_Label("Local IP");
            table.AddItem_Label(getLocalEndpoint());
            table.AddRow();

            table.AddItem_Label("Domain controller");
            table.AddItem_Label(getDomainController());
            table.AddRow();

            table.AddItem_Label("Relay controller");
            table.AddItem_Label(getRelayController());
            table.AddRow();

            table.AddItem_Label("Station ID");
            table.AddItem_Label(OzFeatureMyComputer.StationID);
            table.AddRow();

            table.AddItem_Label("RSA public key");
            // The public key gets a fixed 400px width with break-word wrapping, so the long key
            // wraps instead of widening the table. CSSUpdate applies the changed CSS.
            var label=(OzGPC) table.AddItem_Label(OzFeatureEncryption.RSAKey.PublicKey);
            label.CSS.Box.Width = "400px";
            label.CSS.Text.WordWrap =TextWordWrap.Break_Word;
            label.CSSUpdate();
            table.AddRow();

            table.AddItem_Label("Update DNS");
            DNSUpdateButton=new OzGPC_Button("Update DNS");
            DNSUpdateButton.Class = "OzBlueControlButton OzControlButton";
            DNSUpdateButton.JS.OnClick += JS_OnClick1;
            table.AddItem(DNSUpdateButton);

            list.Add(table);
            return list;
        }

        /// <summary>
        /// Returns an empty string when no chat service is registered. Otherwise the endpoint comes
        /// from OzRelayController; the service lookup only serves as a presence check.
        /// </summary>
        string getLocalEndpoint()
        {
            OzSrvChat service = OzSrvManager.Instance.FirstOrDefault(x => x is OzSrvChat) as OzSrvChat;
            if (service == null) return "";
            return OzRelayController.Instance.GetServiceEndPoint();
        }



        /// <summary>
        /// Returns "Yes" only when a chat service exists and its config sets ProvidesDomainService.
        /// A missing service also counts as "No".
        /// </summary>
        string getDomainController()
        {
            OzSrvChat service = OzSrvManager.Instance.FirstOrDefault(x => x is OzSrvChat) as OzSrvChat;
            if (service == null) return "No";
            if (service.Config.ProvidesDomainService) return "Yes";
            return "No";
        }


        /// <summary>
        /// Same rule as getDomainController, but for ProvidesRelayService.
        /// </summary>
        string getRelayController()
        {
            OzSrvChat service = OzSrvManager.Instance.FirstOrDefault(x => x is OzSrvChat) as OzSrvChat;
            if (service == null) return "No";
            if (service.Config.ProvidesRelayService) return "Yes";
            return "No";
        }


        /// <summary>
        /// Two DNS updates run in order: first OzRelayController for the first chat service
        /// (passing false), then that service's DomainController.
        /// </summary>
        void JS_OnClick1(object sender, OzAjaxUpdateArgs e)
        {
            OzSrvChat service = OzSrvManager.Instance.FirstOrDefault(x => x is OzSrvChat) as OzSrvChat;

            OzRelayController.Instance.UpdateDNS(service, false);

            service.DomainController.UpdateDNS();
            
        }


        OzGPC DnsUpdate
        {
            get
            {
                return _dnsUpdate ?? (_dnsUpdate = createDnsUpdateForm());
            }

        }

        /// <summary>
        /// Each field is nulled after disposal, so a repeated call does nothing.
        /// </summary>
        void DNSUpdateDispose()
        {
            if (DNSUpdateButton != null)
            {
                DNSUpdateButton.JS.OnClick -= JS_OnClick1;
                DNSUpdateButton.Dispose();
                DNSUpdateButton = null;
            }

            if (_dnsUpdate != null)
            {
                _dnsUpdate.Dispose();
                _dnsUpdate = null;
            }
        }



        OzGPC createWelcomeMessageAndInstallButton()
        {
            OzGPC_List list = new OzGPC_List();
            // The label text mixes \r\n line breaks with <BR> markup.
            list.Add_Title("Setup an Instant Messaging (IM) server").Content = new OzGPC_Label ( "Velmora can be configured to provide instant messaging (IM) service for your users and devices. \r\nClick on the 'Setup IM service' button to setup your Instant messaging network. If you setup your instant messaging network your users and \r\nyour devices will be able to communicate with each other over the Internet using peer to peer (P2P) technology. This allows you to send\r\nand receive messages free of charge.<BR><BR>The major difference between the service you can setup here and other P2P networks on the Internet, is that \r\nthis is your private network operated using your server(s). Another major difference is that it can serve both people and Internet of Things (IoT) devices,\r\nwhile other networks can only be used for chat by humans.");
            
            button = list.Add_Button("Setup IM service");
            button.Class = "OzBlueControlButton OzControlButton";
            
            // The OnClick script type is registered on the button before the server-side handler
            // is attached.
            button.JS.InitScript(OzScriptType.OnClick);
            button.JS.OnClick += JS_OnClick;

            return list;
        }

        /// <summary>
        /// Returns early once a chat service exists, so a later click adds no further service. It
        /// shows configForm rather than the tabs; the next IndexB then replaces it with configTabs
        /// because the service is now present.
        /// </summary>
        void JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (isP2PServiceInstalled()) return;
            AddDefaultSrv();
            this.Content = this.configForm;
            this.Refresh();
        }

        /// <summary>
        /// Adds a default OzSrvChat to the manager without starting it. From then on,
        /// isP2PServiceInstalled returns true.
        /// </summary>
        void AddDefaultSrv()
        {
            OzSrvChat service;

            service = new OzSrvChat();

            OzSrvManager.Instance.AddWithoutStart(service);
        }
        

        OzGPC installButton
        {
            get
            {
                return _installButton ?? (_installButton = createWelcomeMessageAndInstallButton());
            }

        }

        /// <summary>
        /// Detaches JS_OnClick before disposing the button, then disposes the cached welcome view.
        /// Both fields are nulled, so a second call is harmless.
        /// </summary>
        void ButtonDispose()
        {
            if (button != null)
            {
                button.JS.OnClick -= JS_OnClick;
                button.Dispose();
                button = null;
            }

            if (_installButton != null)
            {
                _installButton.Dispose();
                _installButton = null;
            }           
        }

    }
}
