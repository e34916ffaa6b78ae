/*
 * Builds the two-factor authentication overview page for the signed-in user. It shows a title, a
 * description, one row per provider (authenticator, phone number, email) with its current status,
 * and, for a single hard-coded account ID only, an options block and a turn-on/turn-off button
 * section. IndexOnce resolves the user, has InitContent create every container, and then runs the
 * Refresh methods, each of which rebuilds its part from the user's OzPowerTwoFactorAuth power.
 * Button clicks come back as "ca" client actions, and the localhost checkbox event writes its
 * setting and rebuilds the options. InitContent must run before any Refresh method, because they
 * all use the containers it creates.
 */
using Ozeki.Common;
using Ozeki.Libs.Ajax;
using Ozeki.Libs.HTTP;
using Ozeki.Libs.Oml;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace Ozeki
{
    public class Page_TwoFactorProviderSetup : OzGPC_List
    {
        /// <summary>
        /// Heading whose Content RefreshTitle replaces, depending on whether protection is active.
        /// </summary>
        private OzGPC_Header _title;
        private OzGPC_List _contentContainer;

        /// <summary>
        /// Created for every user but attached to the page only for the hard-coded account ID
        /// checked in InitContent.
        /// </summary>
        private OzGPC_List _optionsContainer;

        private OzGPC_List _turnOnSection;

        /// <summary>
        /// Sent as the "ca" parameter by the button scripts built in RefreshTurnOnSection and
        /// matched in OnClientActionReceived.
        /// </summary>
        private const string ClientActionEnableTwoFactor = "EnableTwoFactor";
        private const string ClientActionDisableTwoFactor = "DisableTwoFactor";

        /// <summary>
        /// Set in IndexOnce from the session user; every Refresh method and event handler returns
        /// early while it is null.
        /// </summary>
        private OzC _currentUser;

        /// <summary>
        /// Adds the page's own stylesheet and script to the head elements supplied by the base
        /// class.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var l = base.HeadElements();

            l.Add(new OzHtmlHead_CSS("TwoFactorProviderSetup.css"));

            l.Add(new OzHtmlHead_Script("TwoFactorProviderSetup.js"));

            return l;
        }

        public Page_TwoFactorProviderSetup()
        {
            this.Orientation = OzListItemType.Vertical;
            this.Class = "tfps-page";
        }

        /// <summary>
        /// All four containers are created whatever the user is, so the Refresh methods can always
        /// clear them, but only some of them are attached to the page.
        /// </summary>
        private void InitContent()
        {
            var t = new OzGPC_Header("Set up Two-Factor Authentication");
            t.Class = "tfps-title";
            _title = t;

            var d = new OzGPC_Label("Add an extra layer of security to keep this account safe. Once set up, signing in will require a second verification step, so even if a password is compromised, the account stays protected." +
                "<br><br>You can choose from the options below and update them at any time.", OzGPC_Label.ContentMode.Html);
            d.Class = "tfps-desc";


            var t2 = new OzGPC_List();
            t2.Orientation = OzListItemType.Vertical;
            t2.Class = "tfps-content-container";
            _contentContainer = t2;


            var o = new OzGPC_List();
            o.Orientation = OzListItemType.Vertical;
            o.Class = "tfps-content-container";
            _optionsContainer = o;


            var t3 = new OzGPC_List();
            t3.Orientation = OzListItemType.Vertical;
            t3.CSS.Box.MarginTop = "2rem";
            t3.CSS.Box.MarginBottom = "1rem";
            t3.CSSUpdate();
            _turnOnSection = t3;


            this.Add(t);
            this.Add(d);
            this.Add(_contentContainer);

            // For any other account, the options and turn-on sections are still built and
            // refreshed but never rendered, so that account cannot change the enforce setting or
            // switch two-factor on or off here.
            if (_currentUser != null && _currentUser.ID == "admin@localhost")
            {
                this.Add(_optionsContainer);
                this.Add(_turnOnSection);
            }
        }

        private OzGPC CreateSecondsStepsHeader()
        {
            OzGPC_List t = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,

                Class = "tfps-setup-header"
            };

            var h = new OzGPC_Header("Verification methods", OzHeaderType.H1);
            h.Class = "tfps-setup-header-title";

            var d = new OzGPC_Label("Keep this account accessible by keeping verification methods up to date and adding backup options.");
            d.Class = "tfps-setup-header-desc";

            t.Add(h);
            t.Add(d);
            return t;
        }

        /// <summary>
        /// Builds one clickable provider row: icon, then the title and status content side by side,
        /// then a chevron. Clicking anywhere on the row calls tfpsNavigatePage with the page value.
        /// </summary>
        private OzGPC CreateProviderItem(string icon, string title, OzGPC content, string page)
        {
            OzGPC_List t = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,

                Class = "tfps-provider-item"
            };

            // The page value is placed inside a quoted JavaScript literal as is, so callers pass
            // only the fixed Page_TwoFactorSetup page constants.
            t.JS.InitScript(OzScriptType.OnClick, $"tfpsNavigatePage('{page}')");

            var i = new OzGPC_Image(icon);
            i.Class = "tfps-provider-item-icon";

            OzGPC_List d = new OzGPC_List();
            d.Orientation = OzListItemType.Horizontal;
            d.Class = "tfps-provider-item-container";

            var t1 = new OzGPC_List();
            t1.Orientation = OzListItemType.Vertical;
            // The title is HTML-encoded because it is inserted as raw HTML.
            t1.Add(new OzGPC_HtmlRaw(WebUtility.HtmlEncode(title)));
            t1.Class = "tfps-provider-item-title";


            d.Add(t1);
            d.Add(content);

            var t2 = new OzGPC_List();
            t2.Orientation = OzListItemType.Vertical;
            t2.Add(new OzGPC_HtmlRaw("›"));
            t2.Class = "tfps-provider-item-chevron";


            t.Add(i);
            t.Add(d);
            t.Add(t2);

            return t;
        }

        /// <summary>
        /// Status for a configured provider with no connection to check: a green tick next to the
        /// encoded text.
        /// </summary>
        private OzGPC CreateProviderItemContent(string text)
        {
            var d0 = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                Class = "tfps-provider-item-content"
            };
            d0.Add(new OzGPC_Image("green-tick.png", "", "width: 2rem; height: 2rem;"));
            d0.Add(new OzGPC_HtmlRaw($"<span style=\"margin-left: 0.5rem;\">{WebUtility.HtmlEncode(text)}</span>"));
            return d0;
        }

        /// <summary>
        /// Status for a provider that delivers codes over a connection. An empty connectionId shows
        /// "Via routing table" with a green tick, whatever ok is. Otherwise the connection ID is
        /// shown, in red and with an error icon when ok is false. For example, ("+1555", "", false)
        /// gives a green tick, while ("+1555", "SMS1", false) gives a red "SMS1" and Error_red.svg.
        /// </summary>
        private OzGPC CreateProviderItemContent(string text, string connectionId, bool ok)
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Vertical;
            l.ItemDistance = "0";


            l.Add(new OzGPC_HtmlRaw($"<span style=\"margin-left: 0.5rem;\">{WebUtility.HtmlEncode(text)}</span>"));
            if (string.IsNullOrEmpty(connectionId))
            {
                l.Add(new OzGPC_HtmlRaw($"<span style=\"margin-left: 0.5rem;\">Via routing table</span>"));
            }
            else
            {
                string style = ok ? "" : "color:red;";
                l.Add(new OzGPC_HtmlRaw($"<span style=\"margin-left: 0.5rem;{style}\">{WebUtility.HtmlEncode(connectionId)}</span>"));
            }


            OzGPC_List d0 = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                Class = "tfps-provider-item-content"
            };
            // The icon follows the same rule as the text: green when routed by table or when the
            // check passed.
            d0.Add(new OzGPC_Image((string.IsNullOrEmpty(connectionId) || ok) ? "green-tick.png" : "Error_red.svg", "", "width: 2rem; height: 2rem;"));            
            d0.Add(l);

            return d0;
        }

        /// <summary>
        /// Status for a provider that is not set up yet: a yellow warning icon with the prompt
        /// text.
        /// </summary>
        private OzGPC CreateProviderItemContentAdd(string text)
        {
            var d0 = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                Class = "tfps-provider-item-content",
                
            };
            d0.Add(new OzGPC_Image("Warning_yellow.svg", "", "width: 2rem; height: 2rem;"));            
            d0.Add(new OzGPC_HtmlRaw($"<span style=\"margin-left: 0.5rem;\">{WebUtility.HtmlEncode(text)}</span>"));
            return d0;
        }

        /// <summary>
        /// Provider instances used only to ask CanGenerateToken while the phone and email rows are
        /// rendered; they are disposed together with the page.
        /// </summary>
        OzTwoFactorTokenProviderEmail _authProviderEmail = new OzTwoFactorTokenProviderEmail();
        OzTwoFactorTokenProviderPhoneNumber _authProviderPhone = new OzTwoFactorTokenProviderPhoneNumber();

        /// <summary>
        /// The check is repeated under SYNC so that concurrent calls dispose the children only
        /// once. The checkbox handler is detached before disposal so the control no longer refers
        /// back to the page. Base disposal runs last, after the fields are cleared.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                this._title?.Dispose();
                this._title = null;

                this._contentContainer?.Dispose();
                this._contentContainer = null;

                this._optionsContainer?.Dispose();
                this._optionsContainer = null;

                this._turnOnSection?.Dispose();
                this._turnOnSection = null;

                this._authProviderEmail?.Dispose();
                this._authProviderEmail = null;

                this._authProviderPhone?.Dispose();
                this._authProviderPhone = null;

                if (_checkEnforceAuthOnLocalhost != null)

                {
                    _checkEnforceAuthOnLocalhost.OnInputValueChanged -= EnforceAuthOnLocalhost_OnInputValueChanged;
                    _checkEnforceAuthOnLocalhost.Dispose();
                    _checkEnforceAuthOnLocalhost = null;
                }

                base.Dispose();
            }
        }

        /// <summary>
        /// The order matters: the user must be set before InitContent, which decides the visible
        /// sections, and the containers must exist before the Refresh calls fill them.
        /// </summary>
        protected override void IndexOnce(OzHttpRequestParams r)
        {
            var u = OzConnectionManager.Instance[r.Session.UserID];
            _currentUser = u;
            InitContent();
            RefreshTitle();
            RefreshProviders();

            RefreshOptions();

            RefreshTurnOnSection();
            base.IndexOnce(r);
        }

        /// <summary>
        /// Unknown or missing "ca" values are ignored; the base handler runs in every case.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.TryGetParam("ca", out var ca))
            {
                switch (ca)
                {
                    case ClientActionEnableTwoFactor:
                        EnableTwoFactor(true);
                        break;
                    case ClientActionDisableTwoFactor:
                        EnableTwoFactor(false);
                        break;
                }
            }


            base.OnClientActionReceived(request);
        }

        /// <summary>
        /// The title says the account is protected only when the power exists, is enabled and has
        /// at least one configured provider. Any other combination shows the turn-on prompt.
        /// Without a user, the title keeps the heading set in InitContent.
        /// </summary>
        void RefreshTitle()
        {
            if (_currentUser == null)
            {
                return;
            }

            var power = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            if (power == null || !power.IsEnabled() || power.GetConfiguredProviders().Length == 0)
            {
                _title.Content = new OzGPC_Label("Turn on two-factor authentication");
            }
            else
            {
                _title.Content = new OzGPC_Label("Your account is protected by two-factor authentication");
            }
            _title.Refresh();
        }

        /// <summary>
        /// Clears first, so for users other than the hard-coded account the container ends up
        /// empty.
        /// </summary>
        void RefreshOptions()
        {
            _optionsContainer.Clear(true);

            if (_currentUser == null)
            {
                return;
            }

            if (_currentUser.ID != "admin@localhost")
            {
                return;
            }

            // The power may be null here; the checkbox is then shown unchecked.
            var twoFactorAuth = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            

            _optionsContainer.Add(CreateOptionsHeader());

            _optionsContainer.Add(CreateOptionEnforceAuthOnLocalhost(twoFactorAuth));

            _optionsContainer.Refresh();
        }

        /// <summary>
        /// The live checkbox is kept so its handler can be detached when the options are rebuilt or
        /// the page is disposed.
        /// </summary>
        OzGPC_CheckBox? _checkEnforceAuthOnLocalhost = null;

        /// <summary>
        /// Every rebuild creates a new checkbox whose initial state is the stored setting, or false
        /// without a power. The previous checkbox is unsubscribed and disposed, so only one handler
        /// stays attached at a time.
        /// </summary>
        OzGPC CreateOptionEnforceAuthOnLocalhost(OzPowerTwoFactorAuth? twoFactorAuth = null)
        {
            var t2 = new OzGPC_HtmlRaw($"<span>Admin account logins on localhost skip two-factor authentication. Tick the checkbox below to enforce it there.</span>");

            var c = new OzGPC_CheckBox(twoFactorAuth?.IsEnforceAuthOnLocalhost() ?? false);
            c.OnInputValueChanged += EnforceAuthOnLocalhost_OnInputValueChanged;
            if (_checkEnforceAuthOnLocalhost != null)
            {
                _checkEnforceAuthOnLocalhost.OnInputValueChanged -= EnforceAuthOnLocalhost_OnInputValueChanged;
                _checkEnforceAuthOnLocalhost.Dispose();
            }
            _checkEnforceAuthOnLocalhost = c;
            var t1 = new OzGPC_HtmlRaw($"<span><b>Require two-factor authentication for admin console access</b></span>");

            var d1 = new OzGPC_List();
            d1.Orientation = OzListItemType.Horizontal;
            d1.ItemDistance = "0.75rem";
            d1.CSS.Box.AlignItems = BoxAlignItems.Center;
            d1.CSSUpdate();

            d1.Add(c);
            d1.Add(t1);


            var t = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "1rem",
                CSS =
                {
                    Box =
                    {
                        Padding = "0 1.25rem 1.25rem 1.25rem"
                    }
                }

            };
            t.CSSUpdate();
            t.Add(t2);
            t.Add(d1);


            return t;
        }

        /// <summary>
        /// Called when the localhost-enforcement checkbox changes; e.Item is the new ticked state.
        /// </summary>
        private void EnforceAuthOnLocalhost_OnInputValueChanged(object? sender, OzAjaxUpdateArgs_WithItemT<bool> e)
        {
            if (this._currentUser == null)
            {
                return;
            }

            // InstallPower runs before GetPower so that a user who has no two-factor power yet can
            // still store the setting; the null check covers the case where none is available even
            // then.
            this._currentUser.PowerHost.InstallPower(typeof(OzPowerTwoFactorAuth));
            var twoFactorAuth = this._currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();

            if (twoFactorAuth == null)
            {
                return;
            }

            twoFactorAuth.SetEnforceAuthOnLocalhost(e.Item);
            // Rebuilding replaces the checkbox, so it shows the value that was just stored.
            this.RefreshOptions();
        }

        private OzGPC CreateOptionsHeader()
        {
            OzGPC_List t = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,

                Class = "tfps-setup-header"
            };

            var h = new OzGPC_Header("Options", OzHeaderType.H2);
            h.Class = "tfps-setup-header-title";



            t.Add(h);
            return t;
        }

        /// <summary>
        /// All three rows are always added, in a fixed order. With no power, each row shows its add
        /// prompt.
        /// </summary>
        void RefreshProviders()
        {
            _contentContainer.Clear(true);

            if (_currentUser == null)
            {
                return;
            }

            var twoFactorAuth = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();

            _contentContainer.Add(CreateSecondsStepsHeader());

            _contentContainer.Add(CreateProviderItemAuthenticator(twoFactorAuth));

            _contentContainer.Add(CreateProviderItemPhoneNumber(twoFactorAuth));

            _contentContainer.Add(CreateProviderItemEmail(twoFactorAuth));
        }

        /// <summary>
        /// A configured authenticator shows how long ago it was added, using the Authenticator
        /// page's formatter; there is no connection to check.
        /// </summary>
        private OzGPC CreateProviderItemAuthenticator(OzPowerTwoFactorAuth? twoFactorAuth = null)
        {
            OzGPC c;

            OzTwoFactorTokenProviderRecordAuthenticator? rec;
            if (twoFactorAuth != null && twoFactorAuth.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordAuthenticator>(OzTwoFactorProviderType.Authenticator, out rec))
            {
                c = CreateProviderItemContent($"Added: {Page_TwoFactorProviderSetup_Authenticator.FormatRelativeTime(rec.CreatedAt)}");
            }
            else
            {
                c = CreateProviderItemContentAdd("Add authenticator");
            }
            return CreateProviderItem("qr_code_24dp_1F1F1F_FILL0_wght200_GRAD0_opsz40.svg", "Authenticator", c, Page_TwoFactorSetup.UrlParamValuePageAuthenticator);
        }

        private OzGPC CreateProviderItemPhoneNumber(OzPowerTwoFactorAuth? twoFactorAuth = null)
        {
            // The plain password is passed only when the user is an OzUser, otherwise null. The
            // boolean result only decides the red or green connection display, and the reason
            // given through the out parameter is discarded.
            OzUser? u = _currentUser as OzUser;
            bool result = _authProviderPhone.CanGenerateToken(_currentUser, u?.PasswordPlain, out var _);

            OzGPC c;

            OzTwoFactorTokenProviderRecordPhoneNumber? rec;
            if (twoFactorAuth != null && twoFactorAuth.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordPhoneNumber>(OzTwoFactorProviderType.PhoneNumber, out rec))
            {
                c = CreateProviderItemContent(rec.ToPhoneNumber, rec.ToConnection, result);
            }
            else
            {
                c = CreateProviderItemContentAdd("Add a phone number");
            }
            return CreateProviderItem("OzSMSMessage.svg", "Phone number", c, Page_TwoFactorSetup.UrlParamValuePagePhoneNumber);
        }

        private OzGPC CreateProviderItemEmail(OzPowerTwoFactorAuth? twoFactorAuth = null)
        {
            // Same check as for the phone row, made against the email provider.
            OzUser? u = _currentUser as OzUser;
            bool result = _authProviderEmail.CanGenerateToken(_currentUser, u?.PasswordPlain, out var _);

            OzGPC c;

            OzTwoFactorTokenProviderRecordEmail? rec;
            if (twoFactorAuth != null && twoFactorAuth.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordEmail>(OzTwoFactorProviderType.Email, out rec))
            {
                c = CreateProviderItemContent(rec.ToEmail, rec.ToConnection, result);
            }
            else
            {
                c = CreateProviderItemContentAdd("Add an email");
            }
            return CreateProviderItem("OzEmailClient.svg", "Email", c, Page_TwoFactorSetup.UrlParamValuePageEmail);
        }

        /// <summary>
        /// Does not install the power, so if the user has none the action does nothing. Only the
        /// title and the button depend on the enabled flag, so the provider rows and options are
        /// not rebuilt.
        /// </summary>
        void EnableTwoFactor(bool enabled)
        {
            if (this._currentUser == null)
            {
                return;
            }

            var twoFactorAuth = this._currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();

            if (twoFactorAuth == null)
            {
                return;
            }

            twoFactorAuth.SetEnabled(enabled);

            this.RefreshTitle();
            this.RefreshTurnOnSection();
        }

        /// <summary>
        /// Button states: no power, or a power with zero configured providers, gives a disabled
        /// turn-on button. An existing but disabled power gives an active turn-on button, and an
        /// enabled power gives a gray turn-off button. Without a user, the section is left empty.
        /// </summary>
        void RefreshTurnOnSection()
        {
            _turnOnSection.Clear(true);

            if (_currentUser == null)
            {
                return;
            }

            var twoFactorAuth = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();

            if (twoFactorAuth == null)
            {
                var b = new OzGPC_Button("Turn on two-factor authentication");
                b.Class = "OzBlueControlButton OzControlButton";
                b.Enabled = false;
                _turnOnSection.Add(b);

                _turnOnSection.Refresh();
                return;
            }


            if (twoFactorAuth.GetConfiguredProviders().Length == 0)
            {
                var b = new OzGPC_Button("Turn on two-factor authentication");
                b.Class = "OzBlueControlButton OzControlButton";
                b.Enabled = false;
                _turnOnSection.Add(b);

                _turnOnSection.Refresh();
                return;
            }


            if (!twoFactorAuth.IsEnabled())
            {
                var b = new OzGPC_Button("Turn on two-factor authentication");
                b.Class = "OzBlueControlButton OzControlButton";
                // The script sends ca=EnableTwoFactor for this page's ID, which
                // OnClientActionReceived matches.
                b.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionEnableTwoFactor}');");
                _turnOnSection.Add(b);
            }
            else
            {
                var b = new OzGPC_Button("Turn off two-factor authentication");

                b.Class = "OzGrayControlButton OzControlButton";
                // Sends ca=DisableTwoFactor, which OnClientActionReceived passes to
                // EnableTwoFactor(false).
                b.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionDisableTwoFactor}');");
                _turnOnSection.Add(b);
            }


            _turnOnSection.Refresh();
        }
    }
}
