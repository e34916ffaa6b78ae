/*
 * Builds a server-rendered settings page where the signed-in user sets up, edits or removes email
 * delivery of two-factor codes. On first index the page resolves the user from the session and
 * rebuilds two regions: a content container showing the stored email record and a turn-on section
 * offering the setup button. Browser buttons post client actions carrying a "ca" value, which
 * OnClientActionReceived routes to the dialog, send, verify and delete handlers. The setup dialog
 * swaps between an email-entry step and a code-entry step inside one wrapper container. Fields
 * hold the live dialog controls plus the connection and email captured by the send step, which
 * verification reuses.
 */
using System.Collections.Generic;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Page for configuring email-based two-factor authentication.
    /// Features a title with back navigation, a description, and
    /// a list of configured email providers with remove buttons.
    /// </summary>
    public class Page_TwoFactorProviderSetup_Email : OzGPC_List
    {
        /// <summary>
        /// Rebuilt by RefreshTurnOnSection; it holds the setup button and is visible only while the
        /// user has no email record.
        /// </summary>
        private OzGPC_List? _turnOnSection;
        /// <summary>
        /// Rebuilt by RefreshProviders; it holds the card for the stored email record and is hidden
        /// while no record exists.
        /// </summary>
        private OzGPC_List? _contentContainer;

        /// <summary>
        /// Values sent as the "ca" parameter by the clientAction scripts and matched in
        /// OnClientActionReceived; both sides use these constants, so a renamed value stays
        /// consistent.
        /// </summary>
        private const string ClientActionOpenModifyDialog = "OpenModifyDialog";
        private const string ClientActionCloseModifyDialog = "CloseModifyDialog";
        private const string ClientActionShowContentEmail = "ShowContentEmail";
        private const string ClientActionSendCode = "SendCode";
        private const string ClientActionVerifyCode = "VerifyCode";
        private const string ClientActionDeleteProvider = "DeleteProvider";

        /// <summary>
        /// Dialog controls. CreateDialog and the step builders set them, and CloseDialog nulls
        /// them, so they are null whenever no dialog is open.
        /// </summary>
        private OzGPC? _dialog;
        /// <summary>
        /// Wrapper whose Content is replaced when the dialog switches between the email step and
        /// the verify step, leaving the overlay and title in place.
        /// </summary>
        private OzGPC_Container? _dialogContent;
        private OzGPC_ComboBox_Connection_ForRouteSelection? _connectionCombo;
        private OzGPC_TextBox? _emailInput;
        private OzGPC_TextBox? _codeInput;
        private OzGPC_HtmlRaw? _infoHtml;

        /// <summary>
        /// Resolved in IndexOnce. When it is null, both refresh methods leave their regions empty
        /// and the send, verify and delete paths return early or show an error.
        /// </summary>
        private OzC? _currentUser;
        /// <summary>
        /// Captured by SendCode and passed to TryFinishSetup in VerifyCode, so the code is checked
        /// against the values from the last send attempt rather than anything shown later.
        /// </summary>
        private string? _connectionId;
        private string? _email;

        /// <summary>
        /// Auth provider instance used for configuration handling.
        /// </summary>
        private OzTwoFactorTokenProviderEmail _authProvider
            = new OzTwoFactorTokenProviderEmail();

        /// <summary>
        /// Page constructor.
        /// </summary>
        public Page_TwoFactorProviderSetup_Email()
        {
            // Vertical stack capped at 500px. CSSUpdate applies the box settings made just before
            // it.
            Orientation = OzListItemType.Vertical;
            Class = "tfps-page";
            CSS.Box.MaxWidth = "500px";
            CSS.Box.Margin = "0";
            CSSUpdate();

            OzGPC titleSection = CreateTitleSection();

            // Html content mode lets the <br> tags render as line breaks rather than as literal
            // text.
            OzGPC_Label description = new OzGPC_Label(
                "A verification code will be sent to this email address when signing in." +
                "<br><br>" +
                $"Ensure the configured service provider connection remains available at all times. If the configured connection is removed, " +
                "the system will not offer this 2FA option.",
                OzGPC_Label.ContentMode.Html);
            description.Class = "tfps-desc";

            // Created empty here; RefreshTurnOnSection fills it during IndexOnce and after every
            // change to the record.
            OzGPC_List turnOnSection = new OzGPC_List();
            turnOnSection.Orientation = OzListItemType.Vertical;
            turnOnSection.CSS.Box.MarginTop = "2rem";
            turnOnSection.CSSUpdate();
            _turnOnSection = turnOnSection;

            OzGPC_List contentContainer = new OzGPC_List();
            contentContainer.Orientation = OzListItemType.Vertical;
            contentContainer.Class = "tfps-content-container";
            _contentContainer = contentContainer;

            // Insertion order sets the display order: title, description, record card, then the
            // setup button below the card.
            this.Add(titleSection);
            this.Add(description);
            this.Add(contentContainer);
            this.Add(turnOnSection);
        }

        /// <summary>
        /// Extends the inherited head elements so the page also loads its own stylesheet and
        /// script.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var result = base.HeadElements();
            result.Add(new OzHtmlHead_CSS("TwoFactorProviderSetup.css"));
            result.Add(new OzHtmlHead_Script("TwoFactorProviderSetup.js"));
            return result;
        }

        private OzGPC CreateTitleSection()
        {
            OzGPC_List titleSection = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                Class = "tfps-title-row"
            };

            OzGPC_Image backArrow = new OzGPC_Image("arrow_back_24dp_000000_FILL0_wght600_GRAD0_opsz40.svg");
            backArrow.CSS.Box.Width = "3rem";
            backArrow.CSS.Box.Height = "3rem";
            backArrow.CSSUpdate();

            OzGPC_List backButton = new OzGPC_List();
            backButton.Orientation = OzListItemType.Vertical;
            backButton.Class = "tfps-provider-item-iconbtn";
            backButton.CSS.Box.Padding = "1rem";
            backButton.CSSUpdate();
            // The back arrow navigates in the browser by calling tfpsNavigatePage with 'setup'; it
            // sends no client action to this page.
            backButton.JS.InitScript(OzScriptType.OnClick, "tfpsNavigatePage('setup')");
            backButton.Add(backArrow);

            OzGPC_Header title = new OzGPC_Header("Email address for 2FA");
            title.CSS.Box.Margin = "0";
            title.CSSUpdate();

            titleSection.Add(backButton);
            titleSection.Add(title);

            return titleSection;
        }

        /// <summary>
        /// Nests the step content as overlay &gt; dialog box &gt; title plus a flexible wrapper.
        /// The previous wrapper and overlay are disposed before the fields are replaced, so
        /// repeated calls do not keep old instances alive.
        /// </summary>
        private OzGPC CreateDialog(OzGPC content)
        {
            OzGPC_List dialog = new OzGPC_List();
            dialog.Orientation = OzListItemType.Vertical;
            dialog.Class = "tfps-dialog-overlay";

            OzGPC_List dialogContainer = new OzGPC_List();
            dialogContainer.Orientation = OzListItemType.Vertical;
            dialogContainer.Class = "tfps-dialog";

            OzGPC_Header dialogTitle = new OzGPC_Header("Set up email address", OzHeaderType.H3);
            dialogTitle.Class = "tfps-dialog-title";

            // Enable dynamic swapping by wrapping content in a dedicated container
            OzGPC_Container dynamicContainer = new OzGPC_Container();
            dynamicContainer.CSS.Box.Flex = "1";
            dynamicContainer.CSSUpdate();
            dynamicContainer.Content = content;
            _dialogContent?.Dispose();
            _dialogContent = dynamicContainer;

            dialogContainer.Add(dialogTitle);
            dialogContainer.Add(dynamicContainer);
            dialog.Add(dialogContainer);

            _dialog?.Dispose();
            _dialog = dialog;

            return dialog;
        }

        /// <summary>
        /// Builds the email step: connection combo, email box, an empty info area for error
        /// messages, and Cancel and Send buttons. Each stored control disposes its predecessor
        /// first, so SendCode always reads the controls currently shown.
        /// </summary>
        private OzGPC CreateDialogContentEmail()
        {
            OzGPC_List dialogContent = new OzGPC_List();
            dialogContent.Orientation = OzListItemType.Vertical;
            dialogContent.Class = "tfps-dialog-content";

            OzGPC_HtmlRaw selectTitle = new OzGPC_HtmlRaw()
            {
                Html = "<span>Select the connection through which the system will deliver the two-factor authentication code. The selected connection must be active to be eligible for delivering authentication codes.</span>"
            };

            OzGPC_ComboBox_Connection_ForRouteSelection connectionCombo = new OzGPC_ComboBox_Connection_ForRouteSelection();
            connectionCombo.Class = "tfps-connection-combo";
            _connectionCombo?.Dispose();
            _connectionCombo = connectionCombo;

            OzGPC_HtmlRaw emailTitle = new OzGPC_HtmlRaw()
            {
                Html = "<span>Please provide the email address where the system should send the two-factor authentication code.</span>"
            };

            OzGPC_TextBox emailInput = new OzGPC_TextBox()
            {
                Placeholder = "Enter email"
            };
            emailInput.CSS.Box.MarginTop = "0.75rem";
            emailInput.CSS.Box.Width = "100%";
            emailInput.CSS.Box.MaxWidth = "100%";
            emailInput.CSSUpdate();
            _emailInput?.Dispose();
            _emailInput = emailInput;

            // Starts with no markup; SendCode writes error spans into it and refreshes it.
            _infoHtml?.Dispose();
            _infoHtml = new OzGPC_HtmlRaw();

            OzGPC_List buttons = new OzGPC_List();
            buttons.Orientation = OzListItemType.Vertical;
            buttons.Class = "tfps-dialog-buttons";

            OzGPC_Button cancelButton = new OzGPC_Button("Cancel");
            cancelButton.Class = "OzGrayControlButton OzControlButton";
            // The page ID is passed with the action name, so the click reaches this page
            // instance's OnClientActionReceived.
            cancelButton.JS.Script.OnClick.Function =
                new OzJSFunction(
                    $"clientAction('{ID}', 'ca={ClientActionCloseModifyDialog}');");

            OzGPC_Button sendButton = new OzGPC_Button("Send code");
            sendButton.Class = "OzBlueControlButton OzControlButton";
            sendButton.JS.Script.OnClick.Function =
                new OzJSFunction(
                    $"clientAction('{ID}', 'ca={ClientActionSendCode}');");

            buttons.Add(cancelButton);
            buttons.Add(sendButton);

            dialogContent.Add(selectTitle);
            dialogContent.Add(connectionCombo);
            dialogContent.Add(emailTitle);
            dialogContent.Add(emailInput);
            dialogContent.Add(_infoHtml);
            dialogContent.Add(buttons);

            return dialogContent;
        }

        /// <summary>
        /// Builds the code-entry step for the given address. The address is HTML-encoded before it
        /// is placed in the label, and the step reuses the shared info area for verification
        /// errors.
        /// </summary>
        private OzGPC CreateDialogContentVerify(string email)
        {
            OzGPC_List dialogContent = new OzGPC_List();
            dialogContent.Orientation = OzListItemType.Vertical;
            dialogContent.Class = "tfps-dialog-content";

            OzGPC_Label description = new OzGPC_Label(
                $"Enter the 6-digit code sent to {WebUtility.HtmlEncode(email)}.");
            description.Class = "tfps-dialog-desc";
            description.CSS.Box.MarginBottom = "0.75rem";
            description.CSSUpdate();

            OzGPC_TextBox codeInput = new OzGPC_TextBox()
            {
                Placeholder = "Enter code"
            };
            codeInput.CSS.Box.Width = "100%";
            codeInput.CSS.Box.MaxWidth = "100%";
            codeInput.CSSUpdate();
            _codeInput?.Dispose();
            _codeInput = codeInput;

            _infoHtml?.Dispose();
            _infoHtml = new OzGPC_HtmlRaw();

            // Static hint that directs the user to the Outbox. The subject uses the product title
            // from Labeling, and the code is shown masked.
            OzGPC_HtmlRaw showCodeDetails = new OzGPC_HtmlRaw()
            {
                Html =
                    $"<i style=\"margin-top:1rem;color:#6b7280;\">" +
                    $"Didn't receive the email? " +
                    $"Close this dialog and check the account's <b>Outbox</b> for a message with the subject " +
                    $"<b>Your {Labeling.ProductTitle} verification code is: ******</b>. Click on the message to view " +
                    $"the delivery history and find out why it failed to send." +
                    $"</i>"
            };

            OzGPC_List buttons = new OzGPC_List();
            buttons.Orientation = OzListItemType.Vertical;
            buttons.Class = "tfps-dialog-buttons";

            // Back posts ShowContentEmail, which rebuilds the email step with new, empty controls;
            // the entered address is not restored there.
            OzGPC_Button backButton = new OzGPC_Button("Back");
            backButton.Class = "OzGrayControlButton OzControlButton";
            backButton.CSS.Box.MarginRight = "auto";
            backButton.CSSUpdate();
            backButton.JS.Script.OnClick.Function =
                new OzJSFunction(
                    $"clientAction('{ID}', 'ca={ClientActionShowContentEmail}');");

            OzGPC_Button cancelButton = new OzGPC_Button("Cancel");
            cancelButton.Class = "OzGrayControlButton OzControlButton";
            cancelButton.JS.Script.OnClick.Function =
                new OzJSFunction(
                    $"clientAction('{ID}', 'ca={ClientActionCloseModifyDialog}');");

            OzGPC_Button verifyButton = new OzGPC_Button("Verify");
            verifyButton.Class = "OzBlueControlButton OzControlButton";
            verifyButton.JS.Script.OnClick.Function =
                new OzJSFunction(
                    $"clientAction('{ID}', 'ca={ClientActionVerifyCode}');");

            buttons.Add(backButton);
            buttons.Add(cancelButton);
            buttons.Add(verifyButton);

            dialogContent.Add(description);
            dialogContent.Add(codeInput);
            dialogContent.Add(_infoHtml);
            dialogContent.Add(showCodeDetails);
            dialogContent.Add(buttons);

            return dialogContent;
        }

        /// <summary>
        /// Closes any open dialog first so only one overlay is attached. It always opens on the
        /// email step, whether it is reached from the setup button or the Edit link.
        /// </summary>
        private void OpenDialog()
        {
            CloseDialog();

            OzGPC content = CreateDialogContentEmail();
            OzGPC dialog = CreateDialog(content);
            this.Add(dialog);
            Refresh();
        }

        /// <summary>
        /// Removes the overlay with its dispose flag set and nulls every dialog field.
        /// _connectionId and _email are left as they are; the next SendCode overwrites them.
        /// </summary>
        private void CloseDialog()
        {
            this.Remove(_dialog, true);
            _dialog = null;
            _dialogContent = null;
            _connectionCombo = null;
            _emailInput = null;
            _codeInput = null;
            _infoHtml = null;
            Refresh();
        }

        /// <summary>
        /// Returns quietly when no dialog is open. Otherwise it disposes every step control and the
        /// current content before placing a freshly built email step in the wrapper.
        /// </summary>
        private void ShowDialogContentEmail()
        {
            if (_dialogContent == null)
            {
                return;
            }

            _emailInput?.Dispose();
            _emailInput = null;
            _connectionCombo?.Dispose();
            _connectionCombo = null;
            _codeInput?.Dispose();
            _codeInput = null;
            _infoHtml?.Dispose();
            _infoHtml = null;
            _dialogContent.Content?.Dispose();
            _dialogContent.Content = CreateDialogContentEmail();
            _dialogContent.Refresh();
        }

        /// <summary>
        /// Only the code box and info area are replaced here. The step builder assigns new
        /// instances to these fields, so the old ones are disposed first.
        /// </summary>
        private void ShowDialogContentVerify(string email)
        {
            if (_dialogContent == null)
            {
                return;
            }

            _codeInput?.Dispose();
            _codeInput = null;
            _infoHtml?.Dispose();
            _infoHtml = null;
            _dialogContent.Content?.Dispose();
            _dialogContent.Content = CreateDialogContentVerify(email);
            _dialogContent.Refresh();
        }

        /// <summary>
        /// The IsDisposed check is repeated inside the SYNC lock, so two concurrent calls run the
        /// cleanup only once. Owned controls and the auth provider are disposed and nulled before
        /// base disposal.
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

                _turnOnSection?.Dispose();
                _turnOnSection = null;
                _contentContainer?.Dispose();
                _contentContainer = null;
                _infoHtml?.Dispose();
                _infoHtml = null;
                _codeInput?.Dispose();
                _codeInput = null;
                _emailInput?.Dispose();
                _emailInput = null;
                _dialogContent?.Dispose();
                _dialogContent = null;
                _connectionCombo?.Dispose();
                _connectionCombo = null;
                _dialog?.Dispose();
                _dialog = null;
                _authProvider?.Dispose();
                _authProvider = null;
                base.Dispose();
            }
        }

        /// <summary>
        /// Method is called when the first index of the object happens.
        /// </summary>
        protected override void IndexOnce(OzHttpRequestParams r)
        {
            // Looks up the connection for the session's user ID; the result may be null, which the
            // refresh methods handle.
            OzC? currentUser = OzConnectionManager.Instance[r.Session.UserID];
            _currentUser = currentUser;

            // Both regions are built before base.IndexOnce runs.
            RefreshProviders();
            RefreshTurnOnSection();

            base.IndexOnce(r);
        }

        /// <summary>
        /// Method is called when a client action arrived from the user's browser.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Requests without a "ca" value, or with an unknown one, skip the switch; the base
            // handler is called in every case.
            if (request.TryGetParam("ca", out string? ca))
            {
                switch (ca)
                {
                    case ClientActionOpenModifyDialog:
                        OpenDialog();
                        break;

                    case ClientActionCloseModifyDialog:
                        CloseDialog();
                        break;

                    case ClientActionShowContentEmail:
                        ShowDialogContentEmail();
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

                    default:
                        break;
                }
            }

            base.OnClientActionReceived(request);
        }

        /// <summary>
        /// Clears the region with disposal, then shows the card when an Email record exists.
        /// Removing the display override makes the region visible again; with no record, display is
        /// set to none. When a user is resolved, this region and the turn-on section always show
        /// opposite states.
        /// </summary>
        private void RefreshProviders()
        {
            // Clearing happens before the user check, so a null user leaves the region empty.
            _contentContainer!.Clear(isDispose: true);

            if (_currentUser == null)
            {
                return;
            }

            OzPowerTwoFactorAuth? powerUserTwoFactorAuth = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            if (powerUserTwoFactorAuth != null &&
                powerUserTwoFactorAuth.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordEmail>(OzTwoFactorProviderType.Email, out var providerRecord))
            {
                _contentContainer.Add(CreateProviderItemModify(providerRecord));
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
        /// Builds the card for a stored record. It shows the encoded address, then either "Via
        /// routing table" when ToConnection is empty or the encoded connection name. The name turns
        /// red when CanGenerateToken fails for the user and the plain password.
        /// </summary>
        private OzGPC CreateProviderItemModify(OzTwoFactorTokenProviderRecordEmail record)
        {
            OzGPC_List infoSection = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0.25rem",
            };
            infoSection.CSS.Text.FontSize = "1.75rem";
            infoSection.CSSUpdate();

            OzGPC_Hyperlink modifyBtn = new OzGPC_Hyperlink("", "Edit");
            modifyBtn.JS.InitScript(OzScriptType.OnClick, null);
            // preventDefault stops the hyperlink's own navigation after the action is posted.
            modifyBtn.JS.Script.OnClick.Function =
                new OzJSFunction(
                    $"clientAction('{ID}', 'ca={ClientActionOpenModifyDialog}'); event.preventDefault();");

            infoSection.Add(new OzGPC_HtmlRaw("<span>Email</span>"));
            infoSection.Add(new OzGPC_HtmlRaw(
                $"<span style=\"font-size:1.5rem;color:gray;\">{WebUtility.HtmlEncode(record.ToEmail)}</span>"));

            if (string.IsNullOrEmpty(record.ToConnection))
            {
                infoSection.Add(new OzGPC_HtmlRaw("<span style=\"font-size:1.5rem;color:gray;\">Via routing table</span>"));
            }
            else
            {
                // The as cast yields null for a connection that is not an OzUser, in which case a
                // null password is passed.
                OzUser? currentUser = _currentUser as OzUser;
                string? invalidDataMessage;
                // Only the boolean picks the colour, and the message is discarded. _currentUser is
                // non-null here because RefreshProviders returns before building the card when the
                // user is null.
                string style = _authProvider.CanGenerateToken(_currentUser!, currentUser?.PasswordPlain, out invalidDataMessage) ? "color:gray;" : "color:red;";

                infoSection.Add(new OzGPC_HtmlRaw(
                    $"<span style=\"font-size:1.5rem;{style}\">{WebUtility.HtmlEncode(record.ToConnection)}</span>"));
            }
            infoSection.Add(modifyBtn);

            return CreateProviderItem("OzEmailClient.svg", infoSection);
        }

        /// <summary>
        /// Builds a "Not configured" card with a setup link; unlike CreateProviderItem, it has no
        /// remove button.
        /// </summary>
        private OzGPC CreateProviderItemAdd()
        {
            OzGPC_List infoSection = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0.25rem",
            };
            infoSection.CSS.Text.FontSize = "1.75rem";
            infoSection.CSSUpdate();

            OzGPC_Hyperlink modifyBtn = new OzGPC_Hyperlink("", "Set up email address");
            modifyBtn.JS.InitScript(OzScriptType.OnClick, null);
            modifyBtn.JS.Script.OnClick.Function =
                new OzJSFunction(
                    $"clientAction('{ID}', 'ca={ClientActionOpenModifyDialog}'); event.preventDefault();");

            infoSection.Add(new OzGPC_HtmlRaw("<span>Email</span>"));
            infoSection.Add(new OzGPC_HtmlRaw("<span>Not configured</span>"));
            infoSection.Add(modifyBtn);

            OzGPC_List container = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                Class = "tfps-provider-item tfps-provider-item--static"
            };

            OzGPC_Image icon = new OzGPC_Image("OzEmailClient.svg");
            icon.Class = "tfps-provider-item-icon";

            OzGPC_List contentList = new OzGPC_List();
            contentList.Orientation = OzListItemType.Undefined;
            contentList.Class = "tfps-provider-item-container";
            contentList.Add(infoSection);

            container.Add(icon);
            container.Add(contentList);

            return container;
        }

        /// <summary>
        /// Shared card layout: icon, then the content, then a trash button that posts
        /// DeleteProvider to this page.
        /// </summary>
        private OzGPC CreateProviderItem(string icon, OzGPC content)
        {
            OzGPC_List container = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                Class = "tfps-provider-item tfps-provider-item--static"
            };

            OzGPC_Image iconImage = new OzGPC_Image(icon);
            iconImage.Class = "tfps-provider-item-icon";

            OzGPC_List contentList = new OzGPC_List();
            contentList.Orientation = OzListItemType.Undefined;
            contentList.Class = "tfps-provider-item-container";
            contentList.Add(content);

            OzGPC_Image removeIcon = new OzGPC_Image("trash_icon.svg");
            removeIcon.CSS.Box.Width = "2rem";
            removeIcon.CSS.Box.Height = "2rem";
            removeIcon.CSS.Basic.PointerEvents = BasicUIPointerEvents.All;
            removeIcon.CSSUpdate();

            OzGPC_List removeBtn = new OzGPC_List();
            removeBtn.Orientation = OzListItemType.Vertical;
            removeBtn.Class = "tfps-provider-item-iconbtn";
            removeBtn.JS.InitScript(OzScriptType.OnClick, null);
            removeBtn.JS.Script.OnClick.Function =
                new OzJSFunction(
                    $"clientAction('{ID}', 'ca={ClientActionDeleteProvider}');");
            removeBtn.Add(removeIcon);

            container.Add(iconImage);
            container.Add(contentList);
            container.Add(removeBtn);

            return container;
        }

        /// <summary>
        /// Validates in order and stops at the first failure, writing the message into the info
        /// area and refreshing both it and the wrapper. A combo that cannot parse gives a generic
        /// error; a blank or whitespace email, such as "  ", gives a prompt; a failing
        /// TryStartSetup shows its encoded message. Only when all three pass does the dialog move
        /// to the verify step.
        /// </summary>
        private void SendCode()
        {
            // With null arguments, TryParse is used only to read the currently selected value.
            if (!_connectionCombo!
                .TryParse(null, null, null, out object? connectionValObj))
            {
                _infoHtml!.Html = "<span class='tfps-error'>Something went wrong. Please try again.</span>";
                _infoHtml.Refresh();
                _dialogContent!.Refresh();
                return;
            }

            // The as cast gives null when the parsed value is not an OzC, and that null is what
            // TryStartSetup receives.
            _connectionId = (connectionValObj as OzC)?.ID;

            string email = _emailInput!.Value;
            // Stored before validation, so _email holds the latest attempt even when it fails.
            _email = email;

            // Require an email address before sending the code
            if (string.IsNullOrWhiteSpace(email))
            {
                _infoHtml!.Html = "<span class='tfps-error'>Please enter an email address.</span>";
                _infoHtml.Refresh();
                _dialogContent!.Refresh();
                return;
            }

            string? authError;
            if (!_authProvider.TryStartSetup(_currentUser!, _connectionId, email, out authError))
            {
                _infoHtml!.Html = $"<span class='tfps-error'>{WebUtility.HtmlEncode(authError)}</span>";
                _infoHtml.Refresh();
                _dialogContent!.Refresh();
                return;
            }

            ShowDialogContentVerify(email);
        }

        /// <summary>
        /// Reads the entered code and checks it with TryFinishSetup against the connection and
        /// email stored by the last SendCode. On failure, the encoded error appears in the verify
        /// step's info area. On success, both regions are rebuilt before the dialog closes, so the
        /// page shows the new record.
        /// </summary>
        private void VerifyCode()
        {
            string code = _codeInput!.Value;
            var currentUser = _currentUser;
            if (currentUser == null)
            {
                // Error display mirrors SendCode: set the markup, refresh the info control, then
                // refresh the wrapper.
                _infoHtml!.Html = "<span class='tfps-error'>Session expired. Please reload the page.</span>";
                _infoHtml.Refresh();
                _dialogContent!.Refresh();
                return;
            }

            string? authError;
            if (!_authProvider.TryFinishSetup(currentUser, _connectionId!, _email!, code, out authError))
            {
                _infoHtml!.Html = $"<span class='tfps-error'>{WebUtility.HtmlEncode(authError)}</span>";
                _infoHtml.Refresh();
                _dialogContent!.Refresh();
                return;
            }

            RefreshTurnOnSection();
            RefreshProviders();
            CloseDialog();
        }

        /// <summary>
        /// Returns silently when there is no user or no two-factor power. Otherwise it removes the
        /// Email record and rebuilds both regions, which hides the card and brings back the setup
        /// button.
        /// </summary>
        private void DeleteProvider()
        {
            var currentUser = _currentUser;
            if (currentUser == null)
            {
                return;
            }

            OzPowerTwoFactorAuth? powerTwoFactorAuth = currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            if (powerTwoFactorAuth == null)
            {
                return;
            }

            powerTwoFactorAuth.RemoveTokenProviderRecord(OzTwoFactorProviderType.Email);
            RefreshTurnOnSection();
            RefreshProviders();
        }

        /// <summary>
        /// Clears the section with disposal, then shows the setup button when no Email record
        /// exists. With a record, the section is hidden with display none, and removing the record
        /// later restores it.
        /// </summary>
        private void RefreshTurnOnSection()
        {
            _turnOnSection!.Clear(isDispose: true);

            if (_currentUser == null)
            {
                return;
            }

            OzPowerTwoFactorAuth? powerUserTwoFactorAuth = _currentUser.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            // The out discard shows that only the record's existence matters here.
            bool tfaIsOn = powerUserTwoFactorAuth != null && powerUserTwoFactorAuth.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordEmail>(OzTwoFactorProviderType.Email, out _);
            if (!tfaIsOn)
            {
                OzGPC_Button addProviderBtn = new OzGPC_Button("Set up email for two-factor authentication");
                addProviderBtn.Class = "OzBlueControlButton OzControlButton";
                addProviderBtn.JS.Script.OnClick.Function =
                    new OzJSFunction(
                        $"clientAction('{ID}', 'ca={ClientActionOpenModifyDialog}');");

                _turnOnSection.Add(addProviderBtn);
                // Removing the display override undoes a none set by an earlier refresh when a
                // record existed.
                _turnOnSection.CSS.Remove("display");
                _turnOnSection.CSSUpdate();
            }
            else
            {
                OzGPC removeBtn = new OzGPC_Button("Remove email two-factor authentication");
                removeBtn.Class = "OzGrayControlButton OzControlButton";
                removeBtn.JS.Script.OnClick.Function =
                    new OzJSFunction(
                        $"clientAction('{ID}', 'ca={ClientActionDeleteProvider}');");

                _turnOnSection.CSS.Box.Display = BoxDisplay.None;
                _turnOnSection.CSSUpdate();
            }

            _turnOnSection.Refresh();
        }
    }
}
