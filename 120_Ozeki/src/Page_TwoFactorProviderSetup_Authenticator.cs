/*
 * Provides a settings page where the current user sets up, modifies or removes an authenticator
 * app as a second factor. On first index it resolves the user from the session and fills two
 * sections: a turn-on section with a setup button when no authenticator record exists, and a
 * provider container showing the record's card when one does. Buttons and links post a ca value
 * through clientAction, and OnClientActionReceived dispatches on it. Opening the dialog generates
 * a new shared key and QR URI and shows the QR step; Next swaps in the verify step, and Verify
 * finishes setup, rebuilds both sections and closes the dialog. The key, URI and the controls of
 * the current dialog step are kept in fields between these requests, so the later actions depend
 * on an earlier OpenModifyDialog.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Ozeki.WebInterface.GPC.Accessory;
using Ozeki.WebInterface.GPC.Tools;

namespace Ozeki
{
    internal class Page_TwoFactorProviderSetup_Authenticator : OzGPC_List
    {
        private OzGPC_List _turnOnSection;
        private OzGPC_List _contentContainer;

        /// <summary>
        /// There is one provider instance per page, and GenerateCode and VerifyCode both use it, so
        /// a setup started in one request is finished in a later one on the same page.
        /// </summary>
        private OzTwoFactorTokenProviderAuthenticator _authProvider = new OzTwoFactorTokenProviderAuthenticator();
        /// <summary>
        /// _dialog is the overlay currently on the page, and _dialogContent is the container inside
        /// it whose Content swaps between the QR and verify steps. Both are null while no dialog is
        /// open.
        /// </summary>
        private OzGPC? _dialog;
        private OzGPC_Container? _dialogContent;
        /// <summary>
        /// These point at controls inside whichever step is shown and are replaced whenever a step
        /// is built; only the verify step sets _codeInput.
        /// </summary>
        private OzGPC_TextBox? _codeInput;
        private OzGPC_HtmlRaw? _infoHtml;
        /// <summary>
        /// Set on first index from the session, and null when the session's user ID has no
        /// connection.
        /// </summary>
        private OzC? _currentUser;
        /// <summary>
        /// Written by GenerateCode and kept across requests, so Back can redraw the QR step and
        /// Verify can check the code against the same key.
        /// </summary>
        private string? _sharedKey;
        private string? _qrCodeUri;

        /// <summary>
        /// Values of the ca parameter that this page's buttons and links post back through
        /// clientAction; OnClientActionReceived switches on them.
        /// </summary>
        private const string ClientActionOpenModifyDialog = "OpenModifyDialog";
        private const string ClientActionCloseModifyDialog = "CloseModifyDialog";
        private const string ClientActionShowContentVerify = "ShowContentVerify";
        private const string ClientActionShowContentQR = "ShowContentQR";
        private const string ClientActionVerifyCode = "VerifyCode";
        private const string ClientActionDeleteProvider = "DeleteProvider";

        /// <summary>
        /// Builds the static layout in order: title row, description, turn-on section and provider
        /// container. The last two stay empty until IndexOnce fills them for the current user.
        /// </summary>
        public Page_TwoFactorProviderSetup_Authenticator()
        {
            Orientation = OzListItemType.Vertical;
            Class = "tfps-page";
            CSS.Box.MaxWidth = "500px";
            CSS.Box.Margin = "0";
            CSSUpdate();

            var titleSection = CreateTitleSection();

            var description = new OzGPC_Label(@"Use an authenticator app to get verification codes, even when your phone is offline.<br><br>Set up the authenticator app by scanning the QR code or entering the setup key manually.",
                OzGPC_Label.ContentMode.HTML);
            description.Class = "tfps-desc";

            var turnOnSection = new OzGPC_List();
            turnOnSection.Orientation = OzListItemType.Vertical;
            turnOnSection.CSS.Box.MarginTop = "2rem";
            turnOnSection.CSSUpdate();
            _turnOnSection = turnOnSection;

            var contentContainer = new OzGPC_List();
            contentContainer.Orientation = OzListItemType.Vertical;
            contentContainer.Class = "tfps-content-container";
            _contentContainer = contentContainer;

            Add(titleSection);
            Add(description);
            Add(turnOnSection);
            Add(contentContainer);
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            var ret = base.HeadElements();
            ret.Add(new OzHtmlHead_CSS("TwoFactorProviderSetup.css"));
            ret.Add(new OzHtmlHead_Script("TwoFactorProviderSetup.js"));
            return ret;
        }

        /// <summary>
        /// The back arrow only runs the client function tfpsNavigatePage with 'setup'; no server
        /// request is tied to it here.
        /// </summary>
        private OzGPC CreateTitleSection()
        {
            var containerGpc = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                Class = "tfps-title-row",
            };

            var icon = new OzGPC_Image("arrow_back_24dp_000000_FILL0_wght600_GRAD0_opsz40.svg");
            icon.CSS.Box.Width = "3rem";
            icon.CSS.Box.Height = "3rem";
            icon.CSSUpdate();
            var iconButton = new OzGPC_List();
            iconButton.Orientation = OzListItemType.Vertical;
            iconButton.Class = "tfps-provider-item-iconbtn";
            iconButton.CSS.Box.Padding = "1rem";
            iconButton.CSSUpdate();
            iconButton.JS.InitScript(OzScriptType.OnClick, "tfpsNavigatePage('setup')");
            iconButton.Add(icon);

            var headerGpc = new OzGPC_Header("Authenticator app", OzHeaderType.H1);
            headerGpc.CSS.Box.Margin = "0";
            headerGpc.CSSUpdate();
            containerGpc.Add(iconButton);
            containerGpc.Add(headerGpc);
            return containerGpc;
        }

        /// <summary>
        /// Wraps the step content in an overlay, a dialog box with a heading, and a flexible
        /// container whose Content is swapped later. Earlier dialog objects are disposed before the
        /// fields are overwritten. OpenDialog calls CloseDialog first, which already sets both
        /// fields to null, so on that path the Dispose calls act on nothing.
        /// </summary>
        private OzGPC CreateDialog(OzGPC content)
        {
            var outerList = new OzGPC_List();
            outerList.Orientation = OzListItemType.Vertical;
            outerList.Class = "tfps-dialog-overlay";

            var list = new OzGPC_List();
            list.Orientation = OzListItemType.Vertical;
            list.Class = "tfps-dialog";

            var headerGpc = new OzGPC_Header("Set up authenticator app", OzHeaderType.H2);
            headerGpc.Class = "tfps-dialog-title";

            var containerGpc = new OzGPC_Container();
            containerGpc.CSS.Box.Flex = "1";
            containerGpc.CSSUpdate();
            containerGpc.Content = content;

            _dialogContent?.Dispose();
            _dialogContent = containerGpc;

            list.Add(headerGpc);
            list.Add(containerGpc);
            outerList.Add(list);

            _dialog?.Dispose();
            _dialog = outerList;
            return outerList;
        }

        /// <summary>
        /// First step: instructions, a 200px QR image built from the URI, the shared key as text
        /// and an empty message area. Cancel and Next post to this page's ID, so this page's
        /// handler receives them.
        /// </summary>
        private OzGPC CreateDialogContentQR(string qrCodeUri, string sharedKey)
        {
            var lst = new OzGPC_List() { Orientation = OzListItemType.Vertical, Class = "tfps-dialog-content" };

            var descriptionLabel = new OzGPC_Label(
                        "Download and install an authenticator app on your phone. Once installed, scan the QR code or enter the setup key to link it to your account.");
            descriptionLabel.Class = "tfps-dialog-desc";

            var qrCode = OzQRImageHandler.Instance.GetQRImage(qrCodeUri);
            qrCode.CSS.Box.Width = "200px";
            qrCode.CSS.Box.Height = "200px";
            qrCode.CSS.Box.AlignSelf = BoxAlignItems.Center;
            qrCode.CSS.Box.MarginBottom = "2rem";
            qrCode.CSSUpdate();

            var keyDescriptionLabel = new OzGPC_Label("Or enter the setup key manually:");
            keyDescriptionLabel.Class = "tfps-dialog-desc";
            keyDescriptionLabel.CSS.Box.MarginBottom = "0";
            keyDescriptionLabel.CSSUpdate();

            // The key is HTML-encoded before it is placed into raw HTML.
            var keyContainer = new OzGPC_HtmlRaw($"<span class='tfps-shared-key'>{WebUtility.HtmlEncode(sharedKey)}</span>");

            _infoHtml?.Dispose();
            // A new message area replaces the old one, which is disposed first, so the field
            // always belongs to the step being built.
            _infoHtml = new OzGPC_HtmlRaw();

            var buttonsList = new OzGPC_List() { Orientation = OzListItemType.Vertical, Class = "tfps-dialog-buttons" };

            var cancelButton = new OzGPC_Button("Cancel");
            cancelButton.Class = "OzGrayControlButton OzControlButton";
            cancelButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionCloseModifyDialog}');");

            var continueButton = new OzGPC_Button("Next");
            continueButton.Class = "OzBlueControlButton OzControlButton";
            continueButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionShowContentVerify}');");

            buttonsList.Add(cancelButton);
            buttonsList.Add(continueButton);

            lst.Add(descriptionLabel);
            lst.Add(qrCode);
            lst.Add(keyDescriptionLabel);
            lst.Add(keyContainer);
            lst.Add(_infoHtml);
            lst.Add(buttonsList);
            return lst;
        }

        /// <summary>
        /// Second step: a code input kept in _codeInput for VerifyCode to read, a message area for
        /// errors, and Back, Cancel and Verify buttons. Back redraws the QR step from the stored
        /// key and URI, so no new key is generated.
        /// </summary>
        private OzGPC CreateDialogContentVerify()
        {
            var lst = new OzGPC_List() { Orientation = OzListItemType.Vertical, Class = "tfps-dialog-content" };

            var descriptionLabel = new OzGPC_Label(
                        "Enter the 6-digit code shown in your authenticator app to verify the setup.");
            descriptionLabel.Class = "tfps-dialog-desc";
            descriptionLabel.CSS.Box.MarginBottom = "0.75rem";
            descriptionLabel.CSSUpdate();

            var codeInput = new OzGPC_TextBox();
            codeInput.CSS.Box.Width = "100%";
            codeInput.CSS.Box.MaxWidth = "100%";
            codeInput.CSSUpdate();
            codeInput.Placeholder = "Enter code";
            _codeInput?.Dispose();
            _codeInput = codeInput;

            _infoHtml?.Dispose();
            _infoHtml = new OzGPC_HtmlRaw();

            var buttonsList = new OzGPC_List() { Orientation = OzListItemType.Vertical, Class = "tfps-dialog-buttons" };

            var backButton = new OzGPC_Button("Back");
            backButton.Class = "OzGrayControlButton OzControlButton";
            backButton.CSS.Box.MarginRight = "auto";
            backButton.CSSUpdate();
            backButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionShowContentQR}');");

            var cancelButton = new OzGPC_Button("Cancel");
            cancelButton.Class = "OzGrayControlButton OzControlButton";
            cancelButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionCloseModifyDialog}');");

            var verifyButton = new OzGPC_Button("Verify");
            verifyButton.Class = "OzBlueControlButton OzControlButton";
            verifyButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionVerifyCode}');");

            buttonsList.Add(backButton);
            buttonsList.Add(cancelButton);
            buttonsList.Add(verifyButton);

            lst.Add(descriptionLabel);
            lst.Add(codeInput);
            lst.Add(_infoHtml);
            lst.Add(buttonsList);
            return lst;
        }

        /// <summary>
        /// Any open dialog is closed first, so at most one overlay is on the page. The dialog
        /// always opens on the QR step, and the whole page is refreshed to show it.
        /// </summary>
        private void OpenDialog(string qrCodeUri, string sharedKey)
        {
            CloseDialog();
            var content = CreateDialogContentQR(qrCodeUri, sharedKey);
            var dialog = CreateDialog(content);
            Add(dialog);
            Refresh();
        }

        /// <summary>
        /// Clears every dialog reference after removal so later actions see no open dialog, and the
        /// ShowDialogContent methods then return early.
        /// </summary>
        private void CloseDialog()
        {
            Remove(_dialog, true);
            _dialog = null;
            _dialogContent = null;
            _codeInput = null;
            _infoHtml = null;
            Refresh();
        }

        /// <summary>
        /// Returns without effect when no dialog is open. Otherwise the old step's controls and
        /// content are disposed before the new step is built, and only the dialog container is
        /// refreshed, not the whole page.
        /// </summary>
        private void ShowDialogContentQR(string qrCodeUri, string sharedKey)
        {
            if (_dialogContent == null)
                return;

            _codeInput?.Dispose();
            _codeInput = null;
            _infoHtml?.Dispose();
            _infoHtml = null;

            _dialogContent.Content?.Dispose();
            _dialogContent.Content = CreateDialogContentQR(qrCodeUri, sharedKey);
            _dialogContent.Refresh();
        }

        /// <summary>
        /// Same swap as the QR step, with the verify step built in its place.
        /// </summary>
        private void ShowDialogContentVerify()
        {
            if (_dialogContent == null)
                return;

            _codeInput?.Dispose();
            _codeInput = null;
            _infoHtml?.Dispose();
            _infoHtml = null;

            _dialogContent.Content?.Dispose();
            _dialogContent.Content = CreateDialogContentVerify();
            _dialogContent.Refresh();
        }

        /// <summary>
        /// IsDisposed is tested, the lock is taken, and IsDisposed is tested again. The
        /// non-nullable section fields are set with null! after disposal, while the dialog fields
        /// are plain nullable.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                _turnOnSection?.Dispose();
                _turnOnSection = null!;

                _contentContainer?.Dispose();
                _contentContainer = null!;

                _infoHtml?.Dispose();
                _infoHtml = null;

                _codeInput?.Dispose();
                _codeInput = null;

                _dialogContent?.Dispose();
                _dialogContent = null;

                _dialog?.Dispose();
                _dialog = null;

                base.Dispose();
            }
        }

        /// <summary>
        /// The user is resolved from the session's user ID, and both sections are built from that
        /// user's stored two-factor data before the base rendering runs.
        /// </summary>
        protected override void IndexOnce(OzHttpRequestParams r)
        {
            var user = OzConnectionManager.Instance[r.Session.UserID];
            _currentUser = user;

            RefreshTurnOnSection();
            RefreshProviders();

            base.IndexOnce(r);
        }

        /// <summary>
        /// A request without ca, or with an unknown value, changes nothing here;
        /// base.OnClientActionReceived runs in every case.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.TryGetParam("ca", out var action))
            {
                switch (action)
                {
                    case ClientActionOpenModifyDialog:
                        // GenerateCode runs first because it writes the key and URI fields that
                        // OpenDialog reads. Opening from the setup button or the Modify link
                        // therefore always starts with a new key.
                        GenerateCode();
                        OpenDialog(_qrCodeUri, _sharedKey);
                        break;
                    case ClientActionCloseModifyDialog:
                        CloseDialog();
                        break;
                    case ClientActionShowContentQR:
                        ShowDialogContentQR(_qrCodeUri, _sharedKey);
                        break;
                    case ClientActionShowContentVerify:
                        ShowDialogContentVerify();
                        break;
                    case ClientActionVerifyCode:
                        VerifyCode();
                        break;
                    case ClientActionDeleteProvider:
                        DeleteProvider();
                        break;
                }
            }

            base.OnClientActionReceived(request);
        }

        /// <summary>
        /// Rebuilds the provider card on every call, and clearing first prevents duplicate cards;
        /// with no user the container is left empty. When an authenticator record exists, the card
        /// is added and the display style removed so the container shows. Otherwise the container
        /// is hidden with display none.
        /// </summary>
        private void RefreshProviders()
        {
            _contentContainer.Clear(true);

            if (_currentUser == null)
            {
                return;
            }
            var twoFactor = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            if (twoFactor is not null
                && twoFactor.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordAuthenticator>(OzTwoFactorProviderType.Authenticator, out var record))
            {
                _contentContainer.Add(CreateProviderItemModify(record));
                _contentContainer.CSS.Remove("display");
                _contentContainer.CSSUpdate();
            }
            else
            {
                _contentContainer.CSS.Box.Display = BoxDisplay.None;
                _contentContainer.CSSUpdate();
            }

            _contentContainer.Refresh();
        }

        /// <summary>
        /// Card for an existing authenticator: the name, how long ago it was added, and a Modify
        /// link that reopens the setup dialog. The link has an empty target, so
        /// event.preventDefault keeps the browser from following it.
        /// </summary>
        private OzGPC CreateProviderItemModify(OzTwoFactorTokenProviderRecordAuthenticator record)
        {
            var providerContainer = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0.25rem",
            };

            providerContainer.CSS.Text.FontSize = "1.75rem";
            providerContainer.CSSUpdate();

            var link = new OzGPC_Hyperlink("", "Modify authenticator app");
            link.JS.InitScript(OzScriptType.OnClick, null);
            link.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionOpenModifyDialog}'); event.preventDefault();");

            var relativeTime = FormatRelativeTime(record.CreatedAt);

            providerContainer.Add(new OzGPC_HtmlRaw("<span>Authenticator</span>"));
            providerContainer.Add(new OzGPC_HtmlRaw($"<span>Added: {relativeTime}</span>"));
            providerContainer.Add(link);

            return CreateProviderItem("qr_code_24dp_1F1F1F_FILL0_wght200_GRAD0_opsz40.svg", providerContainer);
        }

        /// <summary>
        /// Card for the not-configured state, with its own icon and a Set up link; unlike
        /// CreateProviderItem it has no trash button.
        /// </summary>
        private OzGPC CreateProviderItemAdd()
        {
            var providerContainer = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0.25rem",
            };

            providerContainer.CSS.Text.FontSize = "1.75rem";
            providerContainer.CSSUpdate();

            var link = new OzGPC_Hyperlink("", "Set up authenticator app");
            link.JS.InitScript(OzScriptType.OnClick, null);
            link.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionOpenModifyDialog}'); event.preventDefault();");

            providerContainer.Add(new OzGPC_HtmlRaw("<span>Authenticator</span>"));
            providerContainer.Add(new OzGPC_HtmlRaw("<span>Not configured</span>"));
            providerContainer.Add(link);

            var providerLink = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                Class = "tfps-provider-item tfps-provider-item--static",
            };
            var internalImg = new OzGPC_Image("oz-barcode-icon.svg");
            internalImg.Class = "tfps-provider-item-icon";
            var containerGpc = new OzGPC_List();
            containerGpc.Orientation = OzListItemType.Horizontal;
            containerGpc.Class = "tfps-provider-item-container";

            containerGpc.Add(providerContainer);

            providerLink.Add(internalImg);
            providerLink.Add(containerGpc);
            return providerLink;
        }

        /// <summary>
        /// Common card frame: the icon on the left, the given content, and a trash button that
        /// posts DeleteProvider. Pointer events are set to auto on the trash image so the image
        /// itself can receive clicks.
        /// </summary>
        private OzGPC CreateProviderItem(string icon, OzGPC content)
        {
            var providerLink = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                Class = "tfps-provider-item tfps-provider-item--static",
            };
            var internalImg = new OzGPC_Image(icon);
            internalImg.Class = "tfps-provider-item-icon";
            var containerGpc = new OzGPC_List();
            containerGpc.Orientation = OzListItemType.Horizontal;
            containerGpc.Class = "tfps-provider-item-container";

            containerGpc.Add(content);
            var trash = new OzGPC_Image("trash_icon.svg");
            trash.CSS.Box.Width = "2rem";
            trash.CSS.Box.Height = "2rem";
            trash.CSS.Basic.PointerEvents = BasicUIPointerEvents.Auto;
            trash.CSSUpdate();
            var trashIconbtn = new OzGPC_List();
            trashIconbtn.Orientation = OzListItemType.Vertical;
            trashIconbtn.Class = "tfps-provider-item-iconbtn";
            trashIconbtn.JS.InitScript(OzScriptType.OnClick, null);
            trashIconbtn.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionDeleteProvider}');");
            trashIconbtn.Add(trash);

            providerLink.Add(internalImg);
            providerLink.Add(containerGpc);
            providerLink.Add(trashIconbtn);
            return providerLink;
        }

        /// <summary>
        /// Converts the time to UTC and picks the largest unit under its limit, truncating toward
        /// zero. For example, 90 minutes gives "1 hour ago"; 45 days gives 45 / 30 = 1.5, so "1
        /// month ago"; and 400 days gives "1 year ago". Months count as 30 days and years as 365. A
        /// future time gives a negative span, which falls under one minute and returns "just now".
        /// </summary>
        public static string FormatRelativeTime(DateTime enabledAt)
        {
            var span = DateTime.UtcNow - enabledAt.ToUniversalTime();

            if (span.TotalMinutes < 1)
                return "just now";

            if (span.TotalHours < 1)
                return $"{(int)span.TotalMinutes} minute{Plural((int)span.TotalMinutes)} ago";

            if (span.TotalDays < 1)
                return $"{(int)span.TotalHours} hour{Plural((int)span.TotalHours)} ago";

            if (span.TotalDays < 30)
                return $"{(int)span.TotalDays} day{Plural((int)span.TotalDays)} ago";

            if (span.TotalDays < 365)
                return $"{(int)(span.TotalDays / 30)} month{Plural((int)(span.TotalDays / 30))} ago";

            return $"{(int)(span.TotalDays / 365)} year{Plural((int)(span.TotalDays / 365))} ago";
        }

        /// <summary>
        /// Only a count of exactly 1 gets an empty suffix; any other count gets s.
        /// </summary>
        private static string Plural(int value) => value == 1 ? "" : "s";

        /// <summary>
        /// The key and URI are written into the fields for the dialog to read, while the boolean
        /// result and the last out value are discarded.
        /// </summary>
        private void GenerateCode()
        {
            _authProvider.TryStartSetup(_currentUser, out _sharedKey, out _qrCodeUri, out _);
        }

        /// <summary>
        /// Reads the typed code and finishes setup with the stored shared key. A missing user or a
        /// rejected code writes an error into the message area and refreshes it and the dialog,
        /// which stays open for another try; the provider's error text is HTML-encoded. On success
        /// both sections are rebuilt to show the new record, and then the dialog closes.
        /// </summary>
        private void VerifyCode()
        {
            var userInput = _codeInput!.Value;
            var user = _currentUser;

            if (user == null)
            {
                _infoHtml!.Html = "<span class='tfps-error'>Session expired. Please reload the page.</span>";
                _infoHtml.Refresh();
                _dialogContent!.Refresh();
                return;
            }

            if (!_authProvider.TryFinishSetup(user, _sharedKey, userInput, out var error))
            {
                _infoHtml!.Html = "<span class='tfps-error'>" + WebUtility.HtmlEncode(error) + "</span>";
                _infoHtml.Refresh();
                _dialogContent!.Refresh();
                return;
            }

            RefreshTurnOnSection();
            RefreshProviders();
            CloseDialog();
        }

        /// <summary>
        /// Removes the authenticator record and rebuilds both sections. With no user or no
        /// two-factor power, nothing changes.
        /// </summary>
        private void DeleteProvider()
        {
            var user = _currentUser;
            if (user == null)
                return;

            var tfa = user.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            if (tfa == null)
                return;

            tfa.RemoveTokenProviderRecord(OzTwoFactorProviderType.Authenticator);

            RefreshTurnOnSection();
            RefreshProviders();
        }

        /// <summary>
        /// With no user the section stays empty. Without an authenticator record it holds a Set up
        /// button that opens the dialog. With a record the section is hidden, and removal goes
        /// through the card's trash button in the provider container.
        /// </summary>
        private void RefreshTurnOnSection()
        {
            _turnOnSection.Clear(true);

            if (_currentUser == null)
            {
                return;
            }

            var twoFactor = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            if (twoFactor is null
                || !twoFactor.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordAuthenticator>(OzTwoFactorProviderType.Authenticator, out _))
            {
                var enableButton = new OzGPC_Button("Set up authenticator app");
                enableButton.Class = "OzBlueControlButton OzControlButton";
                enableButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionOpenModifyDialog}');");
                _turnOnSection.Add(enableButton);
                _turnOnSection.CSS.Remove("display");
                _turnOnSection.CSSUpdate();
            }
            else
            {
                var disableButton = (OzGPC)new OzGPC_Button("Remove authenticator app");
                disableButton.Class = "OzGrayControlButton OzControlButton";
                disableButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionDeleteProvider}');");
                _turnOnSection.CSS.Box.Display = BoxDisplay.None;
                _turnOnSection.CSSUpdate();
            }


            _turnOnSection.Refresh();
        }
    }
}
