/*
 * Lets the signed-in user set up, edit and remove phone-number two-factor authentication.
 * IndexOnce stores the session's user, and the two refresh methods then read that user's
 * phone-number token provider record. Without a record, only the set-up button is visible. With a
 * record, the configured number is listed with Edit and delete controls. Every button posts a "ca"
 * value back through clientAction, and OnClientActionReceived dispatches it. Send code calls
 * TryStartSetup and remembers the connection and number in fields, then swaps the dialog to a
 * code-entry page. Verify passes those remembered values to TryFinishSetup.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Ozeki
{
    // Page for setting up the phone number two-factor authentication provider.
    // Shows a turn-on button while no phone number is configured, and the
    // configured phone number with edit and delete options once it is set up.
    internal class Page_TwoFactorProviderSetup_PhoneNumber : OzGPC_List
    {
        /// <summary>
        /// Holds the set-up button while the user has no phone-number record; RefreshTurnOnSection
        /// hides it once a record exists.
        /// </summary>
        private OzGPC_List _turnOnSection; // List for turn on options
        /// <summary>
        /// Holds the configured-number item; RefreshProviders sets display:none on it when there is
        /// no record and removes that rule when there is one.
        /// </summary>
        private OzGPC_List _contentContainer;

        /// <summary>
        /// Each constant is written into client-side clientAction calls as the "ca" parameter and
        /// matched in the OnClientActionReceived switch, so a button and its handler share one
        /// value.
        /// </summary>
        private const string ClientActionOpenModifyDialog = "OpenModifyDialog";
        private const string ClientActionCloseModifyDialog = "CloseModifyDialog";
        private const string ClientActionShowContentPhoneNumber = "ShowContentPhoneNumber";
        private const string ClientActionSendCode = "SendCode";
        private const string ClientActionVerifyCode = "VerifyCode";
        private const string ClientActionDeleteProvider = "DeleteProvider";

        /// <summary>
        /// The overlay root added to this page while the dialog is open; CloseDialog removes it and
        /// sets it back to null.
        /// </summary>
        private OzGPC _dialog;
        /// <summary>
        /// Wraps the current dialog page, so that switching pages replaces only its Content and
        /// keeps the overlay and header.
        /// </summary>
        private OzGPC_Container _dialogContent;
        /// <summary>
        /// These point at controls on the current dialog page. Each is disposed and replaced
        /// whenever a page is rebuilt, and all are null once the dialog is closed.
        /// </summary>
        private OzGPC_ComboBox_Connection_ForRouteSelection _connectionCombo;
        private OzGPC_TextBox _phoneNumberInput;
        private OzGPC_TextBox _codeInput;
        private OzGPC_HtmlRaw _infoHtml;

        /// <summary>
        /// Set in IndexOnce from the session's user ID; the refresh methods and every action read
        /// it instead of looking the user up again.
        /// </summary>
        private OzC _currentUser;

        // Remembers the chosen state between the two dialog content pages.
        private string _connectionId;
        /// <summary>
        /// Filled in SendCode and read by VerifyCode, because by the time Verify is pressed the
        /// phone-number input has been replaced by the code page.
        /// </summary>
        private string _phoneNumber;

        // Token provider used to send and verify the setup code.
        private OzTwoFactorTokenProviderPhoneNumber _authProvider = new OzTwoFactorTokenProviderPhoneNumber();


        public Page_TwoFactorProviderSetup_PhoneNumber()
        {
            this.Orientation = OzListItemType.Vertical;
            this.Class = "tfps-page";
            CSS.Box.MaxWidth = "500px";
            CSS.Box.Margin = "0";
            CSSUpdate();

            OzGPC titleSection = CreateTitleSection();
            OzGPC_Label explanation = new OzGPC_Label("A verification code will be sent to this number when signing in.<br><br>Ensure the configured service provider connection remains available at all times. If the configured connection is removed, the system will not offer this 2FA option.", OzGPC_Label.ContentMode.HTMLInclude);
            explanation.Class = "tfps-desc";
            // Both sections start empty and are filled by IndexOnce through the two refresh
            // methods.
            _turnOnSection = new OzGPC_List(); // <- Reference to turn on section
            _turnOnSection.Orientation = OzListItemType.Vertical;
            _turnOnSection.CSS.Box.MarginTop = "2rem";
            _turnOnSection.CSSUpdate();

            _contentContainer = new OzGPC_List(); // <- Reference to content container
            _contentContainer.Orientation = OzListItemType.Vertical;
            _contentContainer.Class = "tfps-content-container";

            Add(titleSection);
            Add(explanation);
            Add(_turnOnSection);
            Add(_contentContainer);
        }

        // This page specific CSS and script goes to <head>.
        protected override List<OzHtmlHead> HeadElements()
        {
            // Extends the base list instead of replacing it, so the base head entries are kept
            // along with the page's own stylesheet and script.
            List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("TwoFactorProviderSetup.css"));
            list.Add(new OzHtmlHead_Script("TwoFactorProviderSetup.js"));
            return list;
        }

        // ===== Rendering =================================================================

        // The header with back button and title.
        private OzGPC CreateTitleSection()
        {
            OzGPC_List titleRow = new OzGPC_List();
            titleRow.Orientation = OzListItemType.Vertical;
            titleRow.Class = "tfps-title-row";
            OzGPC_Image backImg = new OzGPC_Image("arrow_back_24dp_000000_FILL0_wght600_GRAD0_opsz40.svg");
            backImg.CSS.Box.Width = "3rem";
            backImg.CSS.Box.Height = "3rem";
            backImg.CSSUpdate();

            OzGPC_List backBtn = new OzGPC_List();
            backBtn.Orientation = OzListItemType.Vertical;
            backBtn.Class = "tfps-provider-item-iconbtn";
            backBtn.CSS.Box.Padding = "1rem";
            backBtn.CSSUpdate();
            // The back button runs only a client-side call and sends no action to this page.
            backBtn.JS.InitScript(OzScriptType.OnClick, "tfpsNavigatePage('setup')");
            backBtn.Add(backImg);

            OzGPC_Header configHeader = new OzGPC_Header("Phone number for 2FA", OzHeaderType.H2);
            configHeader.CSS.Box.Margin = "0";
            configHeader.CSSUpdate();

            titleRow.Add(backBtn);
            titleRow.Add(configHeader);

            return titleRow;
        }

        /// <summary>
        /// Nests the given content inside a titled dialog inside an overlay. The previous container
        /// and overlay are disposed before the new ones are stored, so only one dialog is tracked
        /// at a time.
        /// </summary>
        private OzGPC CreateDialog(OzGPC content)
        {
            OzGPC_List overlay = new OzGPC_List();
            overlay.Orientation = OzListItemType.Vertical;
            overlay.Class = "tfps-dialog-overlay";

            OzGPC_List dialog = new OzGPC_List();
            dialog.Orientation = OzListItemType.Vertical;
            dialog.Class = "tfps-dialog";

            OzGPC_Header header = new OzGPC_Header("Set up phone number", OzHeaderType.H3);
            header.Class = "tfps-dialog-title";

            OzGPC_Container dialogContent = new OzGPC_Container();
            dialogContent.CSS.Box.Flex = "1";
            dialogContent.CSSUpdate();
            // Content sits in a container so that the Show* methods can later swap the page
            // without rebuilding the overlay.
            dialogContent.Content = content;

            _dialogContent?.Dispose();
            _dialogContent = dialogContent;

            dialog.Add(header);
            dialog.Add(dialogContent);
            overlay.Add(dialog);
            _dialog?.Dispose();
            _dialog = overlay;
            return overlay;
        }

        private OzGPC CreateDialogContentPhoneNumber()
        {
            OzGPC_List content = new OzGPC_List();
            content.Orientation = OzListItemType.Vertical;
            content.Class = "tfps-dialog-content";

            OzGPC_HtmlRaw intro = new OzGPC_HtmlRaw();
            intro.Html = "<span>Select the connection through which the system will deliver the two-factor authentication code. The selected connection must be active to be eligible for delivering authentication codes.</span>";

            OzGPC_ComboBox_Connection_ForRouteSelection connectionCombo = new OzGPC_ComboBox_Connection_ForRouteSelection();
            connectionCombo.Class = "tfps-connection-combo";
            // The earlier combo is disposed before the field is replaced; SendCode reads the
            // selection from this field.
            _connectionCombo?.Dispose();
            _connectionCombo = connectionCombo;

            OzGPC_HtmlRaw emailIntro = new OzGPC_HtmlRaw();
            emailIntro.Html = "<span>Please provide the phone number where the system should send the two-factor authentication code. Enter the number in international format (for example: +36201234567).</span>";

            OzGPC_TextBox phoneNumberInput = new OzGPC_TextBox();
            phoneNumberInput.CSS.Box.MarginTop = "0.75rem";
            phoneNumberInput.CSS.Box.Width = "100%";
            phoneNumberInput.CSS.Box.MaxWidth = "100%";
            phoneNumberInput.CSSUpdate();
            phoneNumberInput.Placeholder = "Enter phone number";
            _phoneNumberInput?.Dispose();
            _phoneNumberInput = phoneNumberInput;

            _infoHtml?.Dispose();
            // Starts empty; SendCode writes its error messages here.
            _infoHtml = new OzGPC_HtmlRaw(); // <- Reserved space for error messages or similar information

            OzGPC_List buttons = new OzGPC_List();
            buttons.Orientation = OzListItemType.Vertical;
            buttons.Class = "tfps-dialog-buttons";

            OzGPC_Button closeBtn = new OzGPC_Button("Cancel");
            closeBtn.Class = "OzGrayControlButton OzControlButton";
            // Both buttons post this page's ID and an action name back to the server, where
            // OnClientActionReceived picks the handler.
            closeBtn.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionCloseModifyDialog}');");

            OzGPC_Button sendBtn = new OzGPC_Button("Send code");
            sendBtn.Class = "OzBlueControlButton OzControlButton";
            sendBtn.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionSendCode}');");

            buttons.Add(closeBtn);
            buttons.Add(sendBtn);

            content.Add(intro);
            content.Add(connectionCombo);
            content.Add(emailIntro);
            content.Add(phoneNumberInput);
            content.Add(_infoHtml);
            content.Add(buttons);

            return content;
        }

        private OzGPC CreateDialogContentVerify(string phoneNumber)
        {
            OzGPC_List content = new OzGPC_List();
            content.Orientation = OzListItemType.Vertical;
            content.Class = "tfps-dialog-content";

            // The number is HTML-encoded so that typed characters show as text and not as markup.
            OzGPC_Label sentTo = new OzGPC_Label($"Enter the 6-digit code sent to {System.Net.WebUtility.HtmlEncode(phoneNumber)}.");
            sentTo.Class = "tfps-dialog-desc";
            sentTo.CSS.Box.MarginBottom = "0.75rem";
            sentTo.CSSUpdate();

            OzGPC_TextBox codeInput = new OzGPC_TextBox();
            codeInput.CSS.Box.Width = "100%";
            codeInput.CSS.Box.MaxWidth = "100%";
            codeInput.CSSUpdate();
            codeInput.Placeholder = "Enter code";
            _codeInput?.Dispose();
            _codeInput = codeInput;

            _infoHtml?.Dispose();
            // A new empty info area replaces the one from the phone-number page; VerifyCode writes
            // its errors here.
            _infoHtml = new OzGPC_HtmlRaw(); // <- Reserved space for error messages or similar information
            OzGPC_HtmlRaw info = new OzGPC_HtmlRaw();
            info.Html = "<i style=\"margin-top:1rem;color:#6b7280;\">Didn't receive the SMS? Close this dialog and check the account's <b>Outbox</b> for a message with the subject <b>Your " + Labeling.ProductTitle + " verification code is: ******</b>. Click on the message to view the delivery history and find out why it failed to send.</i>";

            OzGPC_List buttons = new OzGPC_List();
            buttons.Orientation = OzListItemType.Vertical;
            buttons.Class = "tfps-dialog-buttons";

            OzGPC_Button backBtn = new OzGPC_Button("Back");
            backBtn.Class = "OzGrayControlButton OzControlButton";
            backBtn.CSS.Box.MarginRight = "auto";
            backBtn.CSSUpdate();
            // Back rebuilds the phone-number page with new, empty controls, so the number and
            // connection entered earlier are not filled back in.
            backBtn.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionShowContentPhoneNumber}');");

            OzGPC_Button closeBtn = new OzGPC_Button("Cancel");
            closeBtn.Class = "OzGrayControlButton OzControlButton";
            closeBtn.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionCloseModifyDialog}');");

            OzGPC_Button verifyBtn = new OzGPC_Button("Verify");
            verifyBtn.Class = "OzBlueControlButton OzControlButton";
            verifyBtn.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionVerifyCode}');");

            buttons.Add(backBtn);
            buttons.Add(closeBtn);
            buttons.Add(verifyBtn);

            content.Add(sentTo);
            content.Add(codeInput);
            content.Add(_infoHtml);
            content.Add(info);
            content.Add(buttons);

            return content;
        }

        // ===== Dialog handling ===========================================================
        private void OpenDialog()
        {
            // Closing first means that pressing Edit or the set-up button while a dialog is open
            // never stacks a second overlay.
            CloseDialog();
            var modal = CreateDialogContentPhoneNumber();
            var dialog = CreateDialog(modal);

            Add(dialog);
            Refresh();
        }

        private void CloseDialog()
        {
            // After the fields are cleared, _dialogContent is null, so the Show* methods return
            // early until OpenDialog runs again.
            Remove(_dialog, true);

            _dialog = null;
            _dialogContent = null;
            _connectionCombo = null;
            _phoneNumberInput = null;
            _codeInput = null;
            _infoHtml = null;
            Refresh();
        }

        private void ShowDialogContentPhoneNumber()
        {
            // Does nothing when no dialog is open, for example if a late "Back" arrives after
            // Cancel.
            if (_dialogContent == null)
                return;

            // Every control field is disposed and cleared before the page is rebuilt, because
            // CreateDialogContentPhoneNumber assigns new ones.
            _phoneNumberInput?.Dispose();
            _phoneNumberInput = null;

            _connectionCombo?.Dispose();
            _connectionCombo = null;

            _codeInput?.Dispose();
            _codeInput = null;
            _infoHtml?.Dispose();
            _infoHtml = null;

            // The old page is disposed before the new one is set, and only the container is
            // refreshed, not the whole page.
            _dialogContent.Content?.Dispose();
            _dialogContent.Content = CreateDialogContentPhoneNumber();
            _dialogContent.Refresh();

        }

        private void ShowDialogContentVerify(string phoneNumber)
        {
            // Same guard as above: the action is ignored while no dialog is open.
            if (_dialogContent == null)
                return;

            _codeInput?.Dispose();
            _codeInput = null;
            _infoHtml?.Dispose();
            _infoHtml = null;

            _dialogContent.Content?.Dispose();
            // The number comes from the caller so that the label shows exactly what was passed to
            // TryStartSetup.
            _dialogContent.Content = CreateDialogContentVerify(phoneNumber);
            _dialogContent.Refresh();
        }

        // ===== Lifetime ==================================================================

        public override void Dispose()
        {
            // The first check skips the lock when disposal is already done; IsDisposed is checked
            // again under SYNC because another thread may have disposed while this one waited.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                _turnOnSection?.Dispose();
                _turnOnSection = null;
                _contentContainer?.Dispose();
                _contentContainer = null;

                // Dialog
                _infoHtml?.Dispose();
                _infoHtml = null;
                _codeInput?.Dispose();
                _codeInput = null;
                _phoneNumberInput?.Dispose();
                _phoneNumberInput = null;
                _dialogContent?.Dispose();
                _dialogContent = null;
                _connectionCombo?.Dispose();
                _connectionCombo = null;
                _dialog?.Dispose();
                _dialog = null;

                // The token provider used for sending and verifying codes is disposed together
                // with the controls, and base.Dispose runs last, still inside the lock.
                _authProvider?.Dispose();
                _authProvider = null;

                base.Dispose();
            }
        }

        // ===== Index logic ===============================================================

        protected override void IndexOnce(OzHttpRequestParams r)
        {
            // The user is looked up by the session's user ID and kept, so both refreshes below and
            // all later actions work on the same user.
            OzC currentUser = OzConnectionManager.Instance[r.Session.UserID];
            _currentUser = currentUser;

            RefreshTurnOnSection();
            RefreshProviders();

            // Both sections are filled before the base indexing runs.
            base.IndexOnce(r);
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string action;
            // When "ca" is missing or unknown, no case matches; base.OnClientActionReceived is
            // called in every case.
            if (request.TryGetParam("ca", out action))
            {
                switch (action)
                {
                    case ClientActionOpenModifyDialog:
                        OpenDialog();
                        break;

                    case ClientActionCloseModifyDialog:
                        CloseDialog();
                        break;

                    case ClientActionShowContentPhoneNumber:
                        ShowDialogContentPhoneNumber();
                        break;

                    case ClientActionSendCode:
                        SendCode();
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

        private void RefreshProviders()
        {
            // The container is cleared first so a removed record leaves no old item; when there is
            // no user, it stays empty and its display rule is left as it was.
            _contentContainer.Clear(true);
            if (_currentUser == null)
                return;

            OzPowerTwoFactorAuth powerTwoFactorAuth = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            OzTwoFactorTokenProviderRecordPhoneNumber record;
            // A record exists only when the user has the two-factor power and it returns a
            // phone-number record; in that case the Edit view is shown.
            if (powerTwoFactorAuth != null && powerTwoFactorAuth.TryGetTokenProviderRecord(OzTwoFactorProviderType.PhoneNumber, out record))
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
   
        // Programmatically prepared items

        private OzGPC CreateProviderItem(OzTwoFactorTokenProviderRecordPhoneNumber record)
        {
            OzGPC_List stack = new OzGPC_List();
            stack.Orientation = OzListItemType.Horizontal;
            stack.ItemDistance = "0.25rem";
            stack.Add(new OzGPC_HtmlRaw("<span>" + System.Net.WebUtility.HtmlEncode(record.ToPhoneNumber) + "</span>"));
            stack.Class = "tfps-provider-item-content";

            return CreateProviderItem("OzContactDetail_PhoneNumber.svg", stack);
        }

        private OzGPC CreateProviderItemModify(OzTwoFactorTokenProviderRecordPhoneNumber record)
        {
            OzGPC_List stack = new OzGPC_List();
            stack.Orientation = OzListItemType.Horizontal;
            stack.ItemDistance = "0.25rem";
            stack.CSS.Text.FontSize = "1.75rem";
            stack.CSSUpdate();

            // The link has an empty address, and preventDefault in its click handler keeps the
            // browser from following it, so only the clientAction call runs.
            OzGPC_Hyperlink hyper = new OzGPC_Hyperlink("", "Edit");
            hyper.JS.InitScript(OzScriptType.OnClick, null);
            hyper.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionOpenModifyDialog}'); event.preventDefault();");

            stack.Add(new OzGPC_HtmlRaw("<span>Phone number</span>"));
            stack.Add(new OzGPC_HtmlRaw("<span style=\"font-size:1.5rem;color:gray;\">" + System.Net.WebUtility.HtmlEncode(record.ToPhoneNumber) + "</span>"));

            // An empty connection means delivery through the routing table. Otherwise the
            // connection name turns red when CanGenerateToken fails for this user and gray when it
            // succeeds; the error text is not shown.
            if (string.IsNullOrEmpty(record.ToConnection))
                stack.Add(new OzGPC_HtmlRaw("<span style=\"font-size:1.5rem;color:gray;\">Via routing table</span>"));
            else
            {
                string color;
                OzUser currentUser = _currentUser as OzUser;
                string error;
                // The plain password is passed only when the current user is an OzUser; for other
                // user types null is passed.
                if (_authProvider.CanGenerateToken(_currentUser, (currentUser != null ? currentUser.PasswordPlain : null), out error))
                    color = "color:gray;";
                else
                    color = "color:red;";

                stack.Add(new OzGPC_HtmlRaw("<span style=\"font-size:1.5rem;" + color + "\">" + System.Net.WebUtility.HtmlEncode(record.ToConnection) + "</span>"));
            }

            stack.Add(hyper);

            return CreateProviderItem("OzSMSMessage.svg", stack);
        }

        private OzGPC CreateHr()
        {
            // A 1px horizontal rule with side margins.
            OzGPC hr = new OzGPC_HR("auto", "1px");
            hr.CSS.Box.Margin = "0 1.25rem";
            hr.CSSUpdate();
            return hr;
        }

        /// <summary>
        /// Builds a full-width button that opens the set-up dialog; enabled controls whether it can
        /// be clicked.
        /// </summary>
        private OzGPC CreateItemAddPhoneNumber(bool enabled)
        {
            OzGPC_List alignCenter = new OzGPC_List();
            alignCenter.Orientation = OzListItemType.Vertical;
            OzGPC_Button button = new OzGPC_Button("Add number phone for 2FA", "100%");
            button.Enabled = enabled;
            button.Class = "OzBlueControlButton OzControlButton";
            button.CSS.Box.Margin = "1rem";
            button.CSSUpdate();
            button.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionOpenModifyDialog}');");
            alignCenter.Add(button);

            return alignCenter;
        }

        // Reusable provider item.
        // - The visual panel is styled by TwoFactorProviderSetup.css.
        // - This helper only supplies the content needed by that CSS: icon, row for text, and clickable delete button.
        private OzGPC CreateProviderItem(string icon, OzGPC content)
        {
            // Lays out icon, content row and delete button inside the panel classes that the page
            // stylesheet styles.
            OzGPC_List item = new OzGPC_List();
            item.Orientation = OzListItemType.Vertical;
            item.Class = "tfps-provider-item tfps-provider-item--static";

            OzGPC_Image img = new OzGPC_Image(icon);
            img.Class = "tfps-provider-item-icon";
            OzGPC_List overlay = new OzGPC_List();
            overlay.Orientation = OzListItemType.Horizontal;
            overlay.Class = "tfps-provider-item-container";
            overlay.Add(content);

            OzGPC_Image delImg = new OzGPC_Image("trash_icon.svg");
            delImg.CSS.Box.Width = "2rem";
            delImg.CSS.Box.Height = "2rem";
            // The trash image ignores pointer events, so clicks on it reach the surrounding delete
            // button's handler.
            delImg.CSS.Basic.PointerEvents = BasicUIPointerEvents.None;
            delImg.CSSUpdate();

            OzGPC_List delBtn = new OzGPC_List();
            delBtn.Orientation = OzListItemType.Vertical;
            delBtn.Class = "tfps-provider-item-iconbtn";
            delBtn.JS.InitScript(OzScriptType.OnClick, null);
            delBtn.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionDeleteProvider}');");
            delBtn.Add(delImg);

            item.Add(img);
            item.Add(overlay);
            item.Add(delBtn);

            return item;
        }

        private void SendCode()
        {
            object selectedConnection;
            // Any parse failure ends with a generic message, and nothing is stored or sent.
            if (!_connectionCombo.TryParse(null, null, null, out selectedConnection))
            {
                _infoHtml.Html = "<span class='tfps-error'>Something went wrong. Please try again.</span>";
                _infoHtml.Refresh();
                _dialogContent.Refresh();
                return;
            }

            OzC conn = selectedConnection as OzC;
            // This is null when the selected object is not an OzC, and it is passed on as null.
            _connectionId = conn?.ID;

            string phoneNumber = _phoneNumberInput.Value;
            // The number is stored before it is checked, so a blank entry overwrites the earlier
            // value. Only blank input is rejected here; the format check is left to TryStartSetup.
            _phoneNumber = phoneNumber;
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                _infoHtml.Html = "<span class='tfps-error'>Please enter a phone number.</span>";
                _infoHtml.Refresh();
                _dialogContent.Refresh();
                return;
            }

            string error;
            // On failure the provider's error is HTML-encoded into the info area and the dialog
            // stays on this page; on success it switches to the code page.
            if (!_authProvider.TryStartSetup(_currentUser, _connectionId, phoneNumber, out error))
            {
                _infoHtml.Html = "<span class='tfps-error'>" + System.Net.WebUtility.HtmlEncode(error) + "</span>";
                _infoHtml.Refresh();
                _dialogContent.Refresh();
                return;
            }

            ShowDialogContentVerify(phoneNumber);
        }

        private void VerifyCode()
        {
            // The code is not checked for blank or length here; TryFinishSetup decides whether it
            // is valid.
            string code = _codeInput.Value;

            OzC currentUser = _currentUser;
            if (currentUser == null)
            {
                _infoHtml.Html = "<span class='tfps-error'>Session expired. Please reload the page.</span>";
                _infoHtml.Refresh();
                _dialogContent.Refresh();
                return;
            }

            string error;
            // Verification uses the connection and number remembered from SendCode, not anything
            // on the current page.
            if (!_authProvider.TryFinishSetup(currentUser, _connectionId, _phoneNumber, code, out error))
            {
                _infoHtml.Html = "<span class='tfps-error'>" + System.Net.WebUtility.HtmlEncode(error) + "</span>";
                _infoHtml.Refresh();
                _dialogContent.Refresh();
                return;
            }

            // Both sections are rebuilt from the new record before the dialog closes, so the
            // configured number appears as soon as the dialog closes.
            RefreshTurnOnSection();
            RefreshProviders();
            CloseDialog();
        }

        /// <summary>
        /// Removes the phone-number record right away, with no confirmation step, and redraws both
        /// sections; it quietly does nothing when there is no user or no two-factor power.
        /// </summary>
        private void DeleteProvider()
        {

            OzC currentUser = _currentUser;
            if (currentUser == null) return;
            OzPowerTwoFactorAuth powerTwoFactorAuth = currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            if (powerTwoFactorAuth == null) return;
            powerTwoFactorAuth.RemoveTokenProviderRecord(OzTwoFactorProviderType.PhoneNumber);
            RefreshTurnOnSection();
            RefreshProviders();
        }

        private void RefreshTurnOnSection()
        {
            // The section is emptied each time and rebuilt from the current record.
            _turnOnSection.Clear(true);
            if (_currentUser == null)
                return;

            OzPowerTwoFactorAuth powerTwoFactorAuth = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();

            OzTwoFactorTokenProviderRecordPhoneNumber record;
            // With no two-factor power or no phone-number record, the set-up button is shown and
            // the display rule is removed so the section becomes visible.
            if (powerTwoFactorAuth == null || !powerTwoFactorAuth.TryGetTokenProviderRecord(OzTwoFactorProviderType.PhoneNumber, out record))
            {
                OzGPC_Button turnOnButton = new OzGPC_Button("Set up phone number for two-factor authentication");
                turnOnButton.Class = "OzBlueControlButton OzControlButton";
                turnOnButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionOpenModifyDialog}');");
                _turnOnSection.Add(turnOnButton);
                _turnOnSection.CSS.Remove("display");
                _turnOnSection.CSSUpdate();
            }
            else
            {

                OzGPC turnOffButton = new OzGPC_Button("Remove phone number two-factor authentication");
                turnOffButton.Class = "OzGrayControlButton OzControlButton";
                turnOffButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionDeleteProvider}');");
                // When a record exists the section is hidden, and removal goes through the delete
                // control on the provider item.
                _turnOnSection.CSS.Box.Display = BoxDisplay.None;
                _turnOnSection.CSSUpdate();
            }
            _turnOnSection.Refresh();
        }
    }
}
