/*
 * Builds the chat server home page: a LAN link to the local server and an Internet section that
 * switches between three panels, an offer, a setup form and an open link, by setting each panel's
 * CSS display and refreshing the page. The Create workspace click validates the inputs, logs in
 * through OzValmeNiaManager, saves those credentials, then posts a signed workspace registration
 * request. The JSON reply decides whether proxy settings are stored with tunneling enabled and the
 * server restarted, or stored with the proxy off; the result label and an https link to the
 * workspace are then updated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ozeki.Libs.GPC;
using Ozeki.Libs.Rest;
using Ozeki.Libs.Ozeki;

namespace Ozeki
{
    public partial class Page_ChatServer_Home : OzGPC_List
    {
        OzGPC_EmailBox _inputUsername;          // input form field
        OzGPC_PasswordBoxSimple _inputPassword; // input for password, not visible
        OzGPC_TextBox _inputWorkspaceName;      //  input form field
        OzGPC_Button _createWorkspaceButton;    // button to send the workspace creation request

        // status message container after the button is clicked:

        OzGPC_Label _usernameErrorLabel;
        OzGPC_Label _passwordErrorLabel;
        OzGPC_Label _workspaceErrorLabel;

        OzGPC_Hyperlink _buttonGoOnline; // link to chatserver on Internet
        OzGPC_Button _buttonShowInternetOffer; // opens the internet access setup form
        OzGPC _internetOffer; // custom server description

        // information container concerning the form + server url
        OzGPC _internetSetupForm;
        /// <summary>
        /// Built in displayInternetOffer before any show or hide method runs, since those use it
        /// without a null check.
        /// </summary>
        OzGPC _internetOpenLink;

        OzGPC_Label _responseLabel; // workspace creation result
        OzGPC_Hyperlink _internetChatButton; // link to chatserver on Internet after successful workspace creation

        /// <summary>
        /// Every control, including the fields above, is created during this call through
        /// createSetupInstructions.
        /// </summary>
        public Page_ChatServer_Home()
        {
            CSS.Box.Display = BoxDisplay.Flex;
            CSS.Box.Flex = "1";
            CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();

            Add(createSetupInstructions());
        }

        OzGPC createSetupInstructions()
        {
            var lst = new OzGPC_List();
            lst.ItemDistance = "3px";
            lst.CSS.Box.MaxWidth = "500px";
            lst.CSS.Box.Padding = "10px";
            lst.CSS.Text.FontSize = "16px";
            lst.CSS.Text.TextAlign = TextAlign.Center;
            lst.CSSUpdate();
            lst.Add(showLanAccess());
            lst.Add(openBrowser());
            // Added last; it creates the three Internet panels and reads the saved proxy state to
            // choose which one is visible.
            lst.Add(displayInternetOffer());

            return lst;
        }

        OzGPC showLanAccess()
        {
            var child = new OzGPC_HtmlRaw(@"
<h1>Contratulations!</h1>
<p>
Now your chat server is up and ready to use.
</p>

<h2>Home network</h2>
<p>
To chat on your home network (your LAN), use the following 
workspace address to open the user interface in a browser.
</p>

");
            return child;
        }

        OzGPC openBrowser()
        {
            var url = "http://" + OzFeatureMyComputer.Instance.IPAddress + ":" + FenreRaChatServer.Instance.ConfigWebserver.HttpPort;
            var button = new OzGPC_Button(url);
            button.AddClass("OzGreenControlButton OzControlButton");
            var btnLink = new OzGPC_Hyperlink(url, button, OzTargetPage._self);
            return btnLink;
        }

        OzGPC internetSetupForm()
        {
            var lst = new OzGPC_List();
            lst.Add(setupInternetAccess());
            lst.Add(setupForm());

            return lst;
        }

        OzGPC setupInternetAccess()
        {
            var help = "https://chathelp.example/p_7502-lecture-2.5-networking-firewall-config-port-forwarding-traffic-proxy.html";
            // The help URL is concatenated into the HTML as the href of the firewall link.
            var child = new OzGPC_HtmlRaw(@"
<H2>Turn on Internet Access</H2>

<p>
To use your chat server from clients on the Internet and from mobile 
devices connected to the mobile network, you can 
<a href='" + help + @"' target=_blank>configure your firewall</a>
on your router to let traffic through, or your can use the 
Ozeki Chat Proxy service by filling out the following form. 
</p>
");
            return child;
        }

        void showInternetConfigForm()
        {
            // Shows the form panel and then refreshes the whole page, not just the panel.
            _internetSetupForm.CSS.Box.Display = BoxDisplay.Block;
            _internetSetupForm.CSSUpdate();
            this.Refresh();
        }

        void hideInternetConfigForm()
        {
            _internetSetupForm.CSS.Box.Display = BoxDisplay.None;
            _internetSetupForm.CSSUpdate();
            this.Refresh();
        }

        OzGPC setupForm()
        {
            var lst = new OzGPC_List();

            var label1 = new OzGPC_Label("myaccount.example username:");
            label1.CSS.Text.FontWeight = OzFontWeight.Bold;
            label1.CSSUpdate();
            lst.Add(label1);
            _inputUsername = new OzGPC_EmailBox("myozekiusername", "", "email@address.com");
            // Prefills the e-mail from the saved account config, which updateAccountConfig writes
            // after a successful login.
            _inputUsername.Value = FenreRaChatServer.Instance.ConfigValmeNia.Username;
            _inputUsername.CSS.Box.MarginTop = "3px";
            _inputUsername.CSSUpdate();
            lst.Add(_inputUsername);
            _usernameErrorLabel = new OzGPC_Label("");
            _usernameErrorLabel.CSS.Color.Color = OzColor.Red;
            _usernameErrorLabel.CSS.Box.MarginTop = "3px";
            _usernameErrorLabel.CSSUpdate();
            lst.Add(_usernameErrorLabel);

            var label2 = new OzGPC_Label("myaccount.example password:");
            label2.CSS.Text.FontWeight = OzFontWeight.Bold;
            label2.CSSUpdate();
            lst.Add(label2);
            _inputPassword = new OzGPC_PasswordBoxSimple("myozekipassword");
            // The stored password is not put back into the field; the user retypes it to resubmit.
            _inputPassword.Value = "";
            _inputPassword.CSS.Box.MarginTop = "3px";
            _inputPassword.CSSUpdate();
            lst.Add(_inputPassword);
            _passwordErrorLabel = new OzGPC_Label("");
            _passwordErrorLabel.CSS.Color.Color = OzColor.Red;
            _passwordErrorLabel.CSS.Box.MarginTop = "3px";
            _passwordErrorLabel.CSSUpdate();
            lst.Add(_passwordErrorLabel);

            var label3text = @"
<p>Pick a workspace name you like, this name will be used
to find your chatserver on the Internet. For example if
your name is John, you can call your workspace: john.chat.example.
</p>
";
            lst.Add(new OzGPC_HtmlRaw(label3text));
            var label3 = new OzGPC_Label("workspace name:");
            label3.CSS.Text.FontWeight = OzFontWeight.Bold;
            label3.CSSUpdate();
            lst.Add(label3);

            var lst2 = new OzGPC_List();
            lst2.CSS.Box.MarginTop = "3px";
            lst2.CSSUpdate();
            // Only a saved name ending in .chat.example is shown, with that suffix removed,
            // because the suffix is printed as a fixed label after the box; e.g. john.chat.example
            // gives john, while any other saved name leaves the box empty.
            string workspaceNameHack = "";
            var workspaceName = FenreRaChatServer.Instance.ConfigChatServer.WorkspaceName;
            if (!string.IsNullOrEmpty(workspaceName) && workspaceName.EndsWith(".chat.example"))
            {
                workspaceNameHack = workspaceName.Replace(".chat.example", "");
            }
            _inputWorkspaceName = new OzGPC_TextBox("myworkspace", "", "john");
            _inputWorkspaceName.Value = workspaceNameHack;
            lst2.Orientation = OzListItemType.Vertical;
            lst2.Add(_inputWorkspaceName);
            lst2.Add(new OzGPC_Label(".chat.example"));
            lst.Add(lst2);

            _workspaceErrorLabel = new OzGPC_Label("");
            _workspaceErrorLabel.CSS.Color.Color = OzColor.Red;
            _workspaceErrorLabel.CSS.Box.MarginTop = "3px";
            _workspaceErrorLabel.CSSUpdate();
            lst.Add(_workspaceErrorLabel);

            _createWorkspaceButton = new OzGPC_Button("Create workspace");
            _createWorkspaceButton.Class = "OzBlueControlButton OzControlButton";
            // This handler is the only entry into the validation and registration flow.
            _createWorkspaceButton.JS.OnClick += CreateWorkspace_OnClick;
            lst.Add(_createWorkspaceButton);

            // Adds the result label and the workspace link under the button; the link starts
            // visible only when the saved config already has the proxy enabled.
            lst.Add(createWorkspaceStatus());

            return lst;
        }

        void CreateWorkspace_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            string username, password, workspacename;

            // validating username:
            username = _inputUsername.Value;
            // Each error label is cleared and refreshed before its own check so an earlier message
            // disappears once that field passes; checks run in field order and stop at the first
            // failure, leaving later fields unchecked.
            _usernameErrorLabel.Text = "";
            _usernameErrorLabel.Refresh();
            if (string.IsNullOrEmpty(username) || !CyneTraStrings.IsEmail2(username))
            {
                _usernameErrorLabel.Text = "Invalid e-mail address. Please enter a valid email.";
                _usernameErrorLabel.Refresh();
                return;
            }

            // validating password:
            password = _inputPassword.Value;
            _passwordErrorLabel.Text = "";
            _passwordErrorLabel.Refresh();
            // Passwords shorter than five characters are refused before the account service is
            // contacted; e.g. abcd fails and abcde passes.
            if (string.IsNullOrEmpty(password) || password.Length < 5)
            {
                _passwordErrorLabel.Text = "Invalid password. Please enter a valid password.";
                _passwordErrorLabel.Refresh();
                return;
            }

            // validating workspace:
            workspacename = _inputWorkspaceName.Value;
            _workspaceErrorLabel.Text = "";
            _workspaceErrorLabel.Refresh();
            // Only lowercase letters, digits and hyphens are accepted; John or john.doe fail,
            // while john-2 passes and becomes john-2.chat.example below.
            if (string.IsNullOrEmpty(workspacename) || !System.Text.RegularExpressions.Regex.Match(workspacename, "^[0-9a-z-]+$").Success)
            {
                _workspaceErrorLabel.Text = "Invalid workspace name. Please don't use any upper case or any special characters.";
                _workspaceErrorLabel.Refresh();
                return;
            }
            workspacename = workspacename + ".chat.example";

            string errorMessage;
            // Failure text from either login or registration goes to the result label, and the
            // Internet link is hidden.
            if(!createWorkspace(username, password, workspacename, out errorMessage))
            {
                displayWorkspaceError(errorMessage);
                return;
            }
            displayWorkspaceSuccess();
        }

        /// <summary>
        /// Runs login and then registration; the keys from a successful login sign the
        /// registration, and errorMessage comes from whichever step failed.
        /// </summary>
        bool createWorkspace(string username, string password, string workspacename, out string errorMessage)
        {
            OzRSAKeys privateKey;
            if(!myozekiAuthenticate(username, password, out privateKey, out errorMessage))
            {
                return false;
            }
            if(!myozekiWorkspaceCreate(username, workspacename, privateKey, out errorMessage))
            {
                return false;
            }
            return true;
        }

        OzGPC internetOpenLink()
        {
            var child1 = new OzGPC_HtmlRaw(@"
<H2>Internet</H2>

<p>
To use your chat server from clients on the Internet and from mobile 
devices connected to the mobile network use the following link. 
</p>
");

            // The link's text and target are taken from the saved WorkspaceName when the page is
            // built.
            _buttonGoOnline = createInternetChatButton();
            showInternetChatButton(_buttonGoOnline);

            var child2 = new OzGPC_HtmlRaw(@"
<H2>Configure</H2>

<p>
To modify your Internet Access settings, for example to
change your workspace name, use the following button. 
</p>
");
            var showBtn = new OzGPC_Button("Configure Internet Access!");
            showBtn.AddClass("OzBlueControlButton OzControlButton");
            // Shares its handler with the offer panel's button, so both open the setup form.
            showBtn.JS.OnClick += ShowInternetOffer_OnClick;

            var lst = new OzGPC_List();
            lst.CSS.Box.MarginTop = "0px";
            lst.CSSUpdate();
            lst.Add(child1);
            lst.Add(_buttonGoOnline);
            lst.Add(child2);
            lst.Add(showBtn);

            return lst;
        }

        void showInternetOpenLink()
        {
            _internetOpenLink.CSS.Box.Display = BoxDisplay.Block;
            _internetOpenLink.CSSUpdate();
            this.Refresh();
        }

        void hideInternetOpenLink()
        {
            _internetOpenLink.CSS.Box.Display = BoxDisplay.None;
            _internetOpenLink.CSSUpdate();
            this.Refresh();
        }


        OzGPC displayInternetOffer()
        {
            _internetOffer = explainInternetOffer();
            _internetSetupForm = internetSetupForm();
            _internetOpenLink = internetOpenLink();
            // The form panel starts hidden in both branches; without a proxy the offer panel
            // shows, with one the open link panel shows.
            if (!FenreRaChatServer.Instance.ConfigChatServer.ProxyEnabled)
            {
                showExplainInternetOffer();
                hideInternetConfigForm();
                hideInternetOpenLink();
            } else
            {
                hideExplainInternetOffer();
                hideInternetConfigForm();
                showInternetOpenLink();
            }

            var lst = new OzGPC_List();
            lst.CSS.Box.MarginTop = "0px";
            lst.CSSUpdate();
            lst.Add(_internetOffer);
            lst.Add(_internetSetupForm);
            lst.Add(_internetOpenLink);

            return lst;
        }

        OzGPC explainInternetOffer()
        {
            var help = "https://chathelp.example/p_7502-lecture-2.5-networking-firewall-config-port-forwarding-traffic-proxy.html";
            var child = new OzGPC_HtmlRaw(@"
<H2>Turn on Internet Access</H2>

<p>
To use your chat server from clients on the Internet and from mobile 
devices connected to the mobile network, you can 
<a href='" + help + @"' target=_blank>configure your firewall</a> on 
your router to let traffic through, or your can use the Ozeki Chat 
Proxy service. 
</p>
");

            _buttonShowInternetOffer = new OzGPC_Button("Turn on Internet Access!");
            _buttonShowInternetOffer.AddClass("OzBlueControlButton OzControlButton");
            _buttonShowInternetOffer.JS.OnClick += ShowInternetOffer_OnClick;

            var lst = new OzGPC_List();
            lst.Add(child);
            lst.Add(_buttonShowInternetOffer);

            return lst;
        }

        void ShowInternetOffer_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Hides both other panels before showing the form, so only the form remains visible.
            hideExplainInternetOffer();
            hideInternetOpenLink();
            showInternetConfigForm();
        }

        void showExplainInternetOffer()
        {
            _internetOffer.CSS.Box.Display = BoxDisplay.Block;
            _internetOffer.CSSUpdate();
            this.Refresh();
        }

        void hideExplainInternetOffer()
        {
            _internetOffer.CSS.Box.Display = BoxDisplay.None;
            _internetOffer.CSSUpdate();
            this.Refresh();
        }

        bool myozekiAuthenticate(string username, string password, out OzRSAKeys privateKey, out string errorMessage)
        {
            privateKey = null;

            OzValmeNia acc;
            // LoginSynchronized fills errorMessage on failure; on success it is reset to empty
            // below.
            if(!OzValmeNiaManager.Instance.LoginSynchronized(username, password, out acc, out errorMessage))
            {
                return false;
            }
            privateKey = acc.RSAKeys;
            // The account is saved before the workspace is registered, so it stays stored even
            // when the registration step later fails.
            updateAccountConfig(username, password, acc);
            errorMessage = "";
            return true;
        }

        // store account in config
        void updateAccountConfig(string username, string password, OzValmeNia acc)
        {
            FenreRaChatServer.Instance.ConfigValmeNia.Username = username;
            FenreRaChatServer.Instance.ConfigValmeNia.Password = password;
            FenreRaChatServer.Instance.ConfigValmeNia.Fullname = acc.Name;
            // Persists the updated ConfigValmeNia through the chat server config manager.
            OzConfigManagerChatServer.Instance.UpdateItem(FenreRaChatServer.Instance.ConfigValmeNia);
        }

        bool myozekiWorkspaceCreate(string useremail, string workspacename, OzRSAKeys privateKey, out string errorMessage)
        {
            // The UTC timestamp, formatted as year-month-day and hour:minute:second on a 24-hour
            // clock, is part of the signed payload.
            var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            // The user header carries the CyneTraStrings.md5 value of the e-mail, not the e-mail
            // itself.
            var username = CyneTraStrings.md5(useremail);
            var postData = OzSerialize.SerializeNJSON(new Dictionary<string, string> {
                { "action", "workspaceregister" },
                { "workspacename", workspacename },
                { "timestamp", timestamp },
            });

            var signature = "";
            // Signs the exact serialized string that is later sent as PostData, so the body must
            // not change after this point.
            OzFeatureEncryption.Sign(postData, privateKey.PrivateKey, out signature);

            var url = $"{OzFeatureValmeNia.Instance.Config.Url}?api=workspace&srv=chatowner";
            var prms = new OzHttpDownloadParams();
            prms.Url = url;
            prms.SetContentTypeToJSON(false);
            prms.RequestHeaders.Add("Ozeki-Station", OzFeatureMyComputer.StationID);
            prms.RequestHeaders.Add("Ozeki-User", username);
            prms.RequestHeaders.Add("Ozeki-Signature", signature);
            prms.PostData = postData;

            if(!OzHttpClient.HttpPOST(prms))
            {
                // A transport failure returns the client's Error text.
                errorMessage = prms.Error;
                return false;
            }
            var html = prms.ResponseString.Trim();
            if (string.IsNullOrEmpty(html))
            {
                errorMessage = "Empty http response received";
                return false;
            }

            Dictionary<string, string> response;
            try
            {
                // Any exception from deserialization becomes an error message that includes the
                // raw response.
                response = OzSerialize.DeserializeNJSON<Dictionary<string, string>>(html);
            } catch
            {
                errorMessage = "Invalid response received. " + html;
                return false;
            }

            // A missing or non-OK status fails; the server's errormessage is returned when present
            // and non-empty, otherwise a generic message.
            if(!response.ContainsKey("status") || response["status"] != "OK")
            {
                if (response.ContainsKey("errormessage") && !string.IsNullOrEmpty(response["errormessage"]))
                {
                    errorMessage = response["errormessage"];
                    return false;
                }
                errorMessage = "Invalid status in response json.";
                return false;
            }

            if (!response.ContainsKey("proxyenabled") || string.IsNullOrEmpty(response["proxyenabled"]))
            {
                errorMessage = "No proxy information in response";
                return false;
            }
            var proxyStr = response["proxyenabled"];
            // proxyenabled must be exactly false or true; with false the workspace name is saved
            // with the proxy off, an empty host, port 0 and null credentials, and the call
            // succeeds without enabling tunneling or restarting the server.
            if(proxyStr == "false")
            {
                updateSettings(workspacename, false, "", 0, null, null);
                errorMessage = "";
                return true;
            }
            if(proxyStr != "true")
            {
                errorMessage = "Invalid proxy information in response";
                return false;
            }

            // With true, the port must parse as an int and the user and password must be
            // non-empty; e.g. a proxyport of 8080 passes while abc fails.
            var proxyHost = response["proxyhost"];
            int proxyPortInt;
            if(!int.TryParse(response["proxyport"], out proxyPortInt))
            {
                errorMessage = "Invalid proxy port nubmer in response";
                return false;
            }
            var proxyUser = response["proxyuser"];
            if(string.IsNullOrEmpty(proxyUser))
            {
                errorMessage = "Invalid proxy user name";
                return false;
            }
            var proxyPassword = response["proxypassword"];
            if(string.IsNullOrEmpty(proxyPassword))
            {
                errorMessage = "Invalid proxy password";
                return false;
            }
            // The proxy password arrives encrypted and is decrypted with the account's RSA keys
            // before it is stored.
            var proxyPasword2 = OzFeatureEncryption.Decrypt(proxyPassword, privateKey, Encoding.ASCII, false, false);

            // The settings are saved first, then tunneling is enabled and the server restarted.
            updateSettings(workspacename, true, proxyHost, proxyPort: proxyPortInt, proxyUser, proxyPasword2);
            FenreRaChatServer.Instance.EnableTunneling();
            startChatServer(workspacename);
            errorMessage = "";

            return true;
        }

        OzGPC createWorkspaceStatus()
        {
            _responseLabel = new OzGPC_Label("");

            _internetChatButton = createInternetChatButton();
            if (FenreRaChatServer.Instance.ConfigChatServer.ProxyEnabled)
            {
                showInternetChatButton(_internetChatButton);
            }
            else
            {
                hideInternetChatButton(_internetChatButton);
            }
            var lst = new OzGPC_List();
            lst.Add(_responseLabel);
            lst.Add(_internetChatButton);

            return lst;
        }

        /// <summary>
        /// Reached after either proxy reply; the link is rebuilt from the WorkspaceName that
        /// updateSettings has just saved.
        /// </summary>
        void displayWorkspaceSuccess()
        {
            showInternetChatButton(_internetChatButton);
            _responseLabel.Text = "Workspace created successfully";
            _responseLabel.Refresh();
        }

        void displayWorkspaceError(string errorMessage)
        {
            hideInternetChatButton(_internetChatButton);
            _responseLabel.Text = errorMessage;
            _responseLabel.Refresh();
        }

        OzGPC_Hyperlink createInternetChatButton()
        {
            var url = "https://" + FenreRaChatServer.Instance.ConfigChatServer.WorkspaceName;
            var button = new OzGPC_Button(url);
            button.AddClass("OzOrangeControlButton OzControlButton");
            var btnLink = new OzGPC_Hyperlink(url, button, OzTargetPage._self);
            return btnLink;
        }

        void showInternetChatButton(OzGPC_Hyperlink h)
        {
            // The URL is recomputed at show time rather than reused from creation, so it follows
            // the latest saved WorkspaceName; the hyperlink's content must be the button built by
            // createInternetChatButton.
            var url = "https://" + FenreRaChatServer.Instance.ConfigChatServer.WorkspaceName;
            h.Href = url;
            var btn = (h.Content as OzGPC_Button);
            btn.Label = url;
            btn.Refresh();
            h.CSS.Box.Display = BoxDisplay.Block;
            h.CSSUpdate();
            h.Refresh();
        }

        void hideInternetChatButton(OzGPC_Hyperlink h)
        {
            h.CSS.Box.Display = BoxDisplay.None;
            h.CSSUpdate();
            h.Refresh();
        }

        void updateSettings(string workspaceName, bool proxyEnabled, string proxyHost, int proxyPort, string proxyUser, string proxyPassword)
        {
            // Loads the stored chat server config, overwrites the workspace name and every proxy
            // field, and saves it back.
            var config = OzConfigManagerChatServer.Instance.SelectByType<OzConfig_ChatServer>();

            config.WorkspaceName = workspaceName;
            config.ProxyEnabled = proxyEnabled;
            config.ProxyHost = proxyHost;
            config.ProxyPort = proxyPort;
            config.ProxyUser = proxyUser;

            // An empty or null password is stored as given; otherwise it is AES-encrypted with
            // ZaltaVel.PasswordFromHardwareID as the key material.
            if (string.IsNullOrEmpty(proxyPassword))
            {
                config.ProxyPassword = proxyPassword;
            }
            else
            {
                config.ProxyPassword = OzFeatureEncryption.EncryptAES(proxyPassword, ZaltaVel.PasswordFromHardwareID);
            }

            OzConfigManagerChatServer.Instance.UpdateItem(config);
        }

        void startChatServer(string workspaceName)
        {
            // Names without the .chat.example suffix leave the server as it is; with the suffix it
            // is stopped and started again.
            if (!workspaceName.EndsWith(".chat.example"))
            {
                return;
            }
            FenreRaChatServer.Instance.StopChatServer();
            FenreRaChatServer.Instance.StartChatServer();
        }

    }
}
