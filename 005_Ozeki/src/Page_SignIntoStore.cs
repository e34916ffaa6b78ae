/*
 * Two-step sign-in page for a ValmeNia account. The same Continue button and key-up script drive
 * both steps. ContinueSignin_OnClick checks whether the login-name box is displayed as Block to
 * decide whether a name or a password is being submitted. A name is checked locally first,
 * otherwise in a background job against the remote account service; either way it is saved in the
 * session as "ValmeNiaEmail" and the form flips to password input. The password step logs in with
 * the remembered name: success hands control back to the owning Page_MyAccount, while failure, or
 * any new render, returns the form to the name step.
 */
using System;
using System.Collections.Generic;

namespace Ozeki 
{
    public class Page_SignIntoStore : OzGPC_List_FullWidth
    {
        /// <summary>
        /// The owning account page, used to switch to account creation and to show details after a
        /// successful login.
        /// </summary>
        private Page_MyAccount _owner;
        private OzGPC_Label _labelEnterUsername;
        private OzGPC_TextBox _textBoxLoginName;
        private OzGPC_PasswordBox _passwordBox;
        private OzGPC_Button _buttonContinue;
        private OzGPC_Button _buttonCreateAccount;
        private OzGPC_Label _labelFeedback;
        /// <summary>
        /// The name accepted in step one, kept between the two clicks; it is reset to "" whenever
        /// the name step is shown again.
        /// </summary>
        private string _loginNameToUseForSignin;
        /// <summary>
        /// The password from the latest submit, read by loginAccount under the lock.
        /// </summary>
        private string _passwordToUseForSignin;

        /// <summary>
        /// Because this is static, a change applies to every page built afterwards; it is read
        /// once, in addTitle, during construction.
        /// </summary>
        public static string LoginFormTitle = "Sign-In";

        protected override List<OzHtmlHead> HeadElements()
        {
            // This extends the base head list rather than replacing it, so the base elements are
            // still included.
            List<OzHtmlHead> result = base.HeadElements();
            result.Add(new OzHtmlHead_Script("SignInToStore.js"));
            return result;
        }

        public Page_SignIntoStore(Page_MyAccount owner)
        {
            _owner = owner;

            // The call order here fixes the vertical order of the sections: title, form, feedback,
            // separator, then the create-account button.
            ItemDistance = "20px";
            addTitle();
            addLoginForm();
            addFeedback();
            addSeparator();
            addCreateAccountButton();
        }

        private void addTitle()
        {
            OzGPC_List titleList = new OzGPC_List();
            titleList.Orientation = OzListItemType.Horizontal;
            titleList.CSS.Box.Margin = "0 auto";
            titleList.CSSUpdate();
            
            OzGPC_Image img = new OzGPC_Image("Ozeki3D.svg");
            img.CSS.Box.Width = "64px";
            img.CSSUpdate();
            titleList.Add(img);
            
            OzGPC_Label title = new OzGPC_Label(LoginFormTitle);
            title.CSS.Text.FontSize = "48px";
            title.CSS.Text.FontWeight = OzFontWeight.Bold;
            title.CSS.Box.Padding = "20px";
            title.CSS.Color.Color = OzColor.Gray;
            title.CSSUpdate();
            titleList.Add(title);
            
            Add(titleList);
        }

        private void addLoginForm()
        {
            OzGPC_List loginForm = new OzGPC_List();
            // The shared helper gives the form its dashed, rounded 500px box.
            AddBorderBox(loginForm);

            _labelEnterUsername = createLabel_EnterUsername();
            _textBoxLoginName = createTextBox_LoginName();
            // The password box starts hidden (Display None), so only the name box shows until step
            // two.
            _passwordBox = createPasswordBox_StorePassword();   
            _buttonContinue = createButton_Continue();  
            
            OzGPC_Label labelTermsAndConditions = new OzGPC_Label("By signing-in you agree to Ozeki's Conditions of Use & Sale. " +
                "Please see our Privacy Notice, our Cookies Notice and our Interest-Based Ads Notice at www.vendor.example.");

            // Both inputs call ContinueSignin with the Continue button's ID on key-up, so the
            // button must be created before these lines.
            _textBoxLoginName.JS.InitScript(OzScriptType.OnKeyUp);
            _textBoxLoginName.JS.Script.OnKeyUp.Function.Custom = "ContinueSignin('" + _buttonContinue.ID + "', event);";
            _textBoxLoginName.JS.Script.OnKeyUp.Function.SendDefault = true;

            _passwordBox.JS.InitScript(OzScriptType.OnKeyUp);
            _passwordBox.JS.Script.OnKeyUp.Function.Custom = "ContinueSignin('" + _buttonContinue.ID + "', event);";
            _passwordBox.JS.Script.OnKeyUp.Function.SendDefault = true;

            loginForm.Add(_labelEnterUsername);
            loginForm.Add(_textBoxLoginName);
            loginForm.Add(_passwordBox);
            loginForm.Add(_buttonContinue);
            loginForm.Add(labelTermsAndConditions);
            loginForm.Add(createForgotPasswordLink());

            Add(loginForm);
        }

        private OzGPC_Label createLabel_EnterUsername()
        {
            return new OzGPC_Label("E-mail or phone") { Bold = true, SocketLinkEnabled = true };
        }

        private OzGPC_TextBox createTextBox_LoginName()
        {
            OzGPC_TextBox result = new OzGPC_TextBox("StoreLoginName") { CSS = { Box = { Width = "400px" }, Text = { FontSize = "30px" } } };
            result.CSSUpdate();
            // The box is prefilled with the feature's default ValmeNia value; displayUserNameInput
            // may overwrite it with the email stored in the session.
            result.Value = OzFeatureValmeNia.GetDefaultValmeNia();
            result.SocketLinkEnabled = true;
            return result;
        }

        private OzGPC_PasswordBox createPasswordBox_StorePassword()
        {
            OzGPC_PasswordBox result = new OzGPC_PasswordBox("StorePassword") { CSS = { Box = { Display = BoxDisplay.None, Width = "400px" }, Text = { FontSize = "30px" } } };
            result.CSSUpdate();
            return result;
        }

        private OzGPC_Button createButton_Continue()
        {
            OzGPC_Button result = new OzGPC_Button("Continue") { Class = "OzBlueControlButton OzControlButton", CSS = { Box = { Width = "400px" } } };
            result.CSSUpdate();
            // One click handler serves both steps; ContinueSignin_OnClick tells them apart.
            result.JS.OnClick += ContinueSignin_OnClick;
            result.SocketLinkEnabled = true;
            return result;
        }

        private OzGPC createForgotPasswordLink()
        {
            OzGPC_Label label = new OzGPC_Label("Forgot password");
            label.CSS.Color.Color = OzColor.Blue;
            label.CSSUpdate();

            return new OzGPC_Hyperlink("https://accounts.example/index.php?owpn=page_authentication_passwordforgot", label);
        }

        private void addFeedback()
        {
            _labelFeedback = new OzGPC_Label();
            _labelFeedback.CSS.Text.FontSize = "18px";
            _labelFeedback.CSS.Text.TextDecorationColor = OzColor.Blue;
            _labelFeedback.CSS.Box.Margin = "0 auto";
            _labelFeedback.CSS.Box.PaddingTop = "10px";
            _labelFeedback.CSS.Box.PaddingBottom = "10px";
            _labelFeedback.CSSUpdate();
            _labelFeedback.SocketLinkEnabled = true;
            Add(_labelFeedback);
        }

        private void addSeparator()
        {
            OzGPC_Label separator = new OzGPC_Label("New to Ozeki?");
            separator.CSS.Text.FontSize = "12px";
            separator.CSS.Text.TextDecorationColor = OzColor.Gray;
            separator.CSS.Box.Margin = "0 auto";
            separator.CSS.Box.PaddingTop = "20px";
            separator.CSS.Box.PaddingBottom = "10px";
            separator.CSSUpdate();
            Add(separator);
        }

        private void addCreateAccountButton()
        {
            _buttonCreateAccount = new OzGPC_Button("Create your Valmenia");
            _buttonCreateAccount.Class = "OzGrayControlButton OzControlButton";
            _buttonCreateAccount.CSS.Box.Width = "400px";
            _buttonCreateAccount.CSS.Box.Margin = "0 auto";
            _buttonCreateAccount.CSSUpdate();
            _buttonCreateAccount.JS.OnClick += CreateAccount_OnClick;
            Add(_buttonCreateAccount);
        }

        private void CreateAccount_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _owner.DisplayCreateAccount();
        }

        /// <summary>
        /// This is public and static so other pages can reuse the same bordered-box style. It calls
        /// CSSUpdate itself, so callers need not.
        /// </summary>
        public static void AddBorderBox(OzGPC box)
        {
            box.CSS.Box.Width = "500px";
            box.CSS.Border.Width = "1px";
            box.CSS.Border.Style = OzBorderStyle.Dashed;
            box.CSS.Border.Color = OzColor.DarkGray;
            box.CSS.Border.Radius = "10px";
            box.CSS.Box.Margin = "0 auto";
            box.CSS.Box.Padding = "40px";
            box.CSSUpdate();
        }

        public override void Dispose()
        {
            // Click handlers are detached and the buttons disposed before the base list is
            // disposed.
            disposeContinueButton();
            disposeCreateAccountButton();
            base.Dispose();
        }

        private void disposeContinueButton()
        {
            // The null check, together with nulling the field below, makes a second Dispose a
            // no-op for this button.
            if (_buttonContinue == null)
            {
                return;
            }
            if (_buttonContinue.JS != null)
            {
                _buttonContinue.JS.OnClick -= ContinueSignin_OnClick;
            }
            _buttonContinue.Dispose();
            _buttonContinue = null;
        }

        private void disposeCreateAccountButton()
        {
            if (_buttonCreateAccount == null)
            {
                return;
            }
            if (_buttonCreateAccount.JS != null)
            {
                _buttonCreateAccount.JS.OnClick -= CreateAccount_OnClick;
            }
            _buttonCreateAccount.Dispose();
            _buttonCreateAccount = null;
        }

        private void ContinueSignin_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            clearFeedbackLabel();

            // The name box's Display is the step flag: Block means step one (name), and anything
            // else means step two (password). displayUserNameInput, run on every render, sets it
            // to Block, and displayPasswordInput sets it to None.
            if (_textBoxLoginName.CSS.Box.Display == BoxDisplay.Block)
            {
                processLoginNameSubmit(e);
            }
            else
            {
                processPasswordSubmit(e);
            }
        }

        private void processLoginNameSubmit(OzAjaxUpdateArgs e)
        {
            // Surrounding whitespace is trimmed. An input such as "   " becomes empty and stops
            // here, with the error shown in the feedback label.
            string loginName = CyneTraStrings.Trim(_textBoxLoginName.Value);

            if ( string.IsNullOrEmpty(loginName) )
            {
                log(LogLevel.Error,"Please provide your email address.");
                return;
            }

            // A local hit skips the remote lookup and switches to password input straight away,
            // within this request.
            if (OzValmeNiaManager.Instance.AccountExistLocally(loginName))
            {
                e.Session.AddOrUpdatePersistentSessionData("ValmeNiaEmail", loginName);
                goToPasswordInput(loginName);
                return;
            }

            log(LogLevel.Info,"Looking up account at accounts.example: " + loginName);

            // The remote check runs as a background job so this handler returns without waiting.
            // The outcome appears later, through the feedback label or the password form.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("Page_CreateAccount/form_OnSubmit",()=> {findAccount(e, loginName);});
        }

        private void findAccount(OzAjaxUpdateArgs e, string loginName)
        {
            // The lock serializes this with loginAccount, so a lookup and a login on this page
            // never run at the same time.
            lock (this)
            {
                string err;
                // On failure, err carries the message, which is shown in the feedback label and
                // logged; the form stays at the name step.
                if (!OzValmeNiaManager.Instance.AccountExistsRemotely(loginName, out err))
                {
                    log(LogLevel.Error,err);
                    return ;
                }

                // The name is stored so that a later return to the name step prefills the box with
                // it (see displayUserNameInput).
                e.Session.AddOrUpdatePersistentSessionData("ValmeNiaEmail", loginName);
                goToPasswordInput(loginName);
            }
        }

        private void goToPasswordInput(string loginName)
        {
            _loginNameToUseForSignin = loginName;    
            displayPasswordForm();
            clearFeedbackLabel();
        }

        private void log(LogLevel logLevel, string message)
        {
            // Each message is both shown in the feedback label and written to the ValmeNia log
            // source.
            _labelFeedback.Text = message;
            _labelFeedback.Refresh();
            OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, logLevel, message);
        }

        private void displayPasswordForm()
        {
            displayPasswordInput();
            clearFeedbackLabel();
        }

        private void processPasswordSubmit(OzAjaxUpdateArgs e)
        {
            string password = _passwordBox.Value;
            // This message stays visible during the login. On failure, loginAccount replaces it
            // with the error text.
            log(LogLevel.Info,"Signing in as " + _loginNameToUseForSignin + "...");
            _passwordToUseForSignin = password;
            loginAccount(e);
        }

        private void loginAccount(OzAjaxUpdateArgs e)
        {
            lock (this)
            {
                OzValmeNia Account;

                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource,LogLevel.Error, "Password received for " + _loginNameToUseForSignin);

                string error;
                // The login uses the name remembered from step one and the password just
                // submitted.
                if (OzValmeNiaManager.Instance.LoginSynchronized(_loginNameToUseForSignin, _passwordToUseForSignin,out Account, out error))
                {
                    // On success, the manager is told about the login for this session, and the
                    // owner page then switches to the account details.
                    OzValmeNiaManager.Instance.CallOnGuiLogin(Account, e.Session);
                    _owner.DisplayDetailsIfLoggedIn(e.Request);
                }
                else
                {
                    // The form is reset to step one before logging, because the reset does not
                    // touch the feedback label; the error text set afterwards stays visible.
                    displayUserNameInput(e.Session);
                    log(LogLevel.Error,error);
                }
            }
        }

        /// <summary>
        /// Raised by CallOnLoginRequest with this page as the sender.
        /// </summary>
        public event EventHandler<OzLoginEventArgs> OnLoginRequested;

        public void CallOnLoginRequest(OzLoginEventArgs args)
        {
            OnLoginRequested.Raise(this, args);
        }

        public void LoginFailed(OzAuthenticationResult Result, OzHttpSession session)
        {
        }

        public void LoginSuccess(OzAuthenticationResult Result, OzHttpSession session)
        {
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // Every render restarts at the name step with an empty feedback label, so a reload
            // discards a half-finished sign-in.
            displayUserNameInput(r.Session);
            clearFeedbackLabel();
            base.IndexB(r);
        }

        private void clearFeedbackLabel()
        {
            _labelFeedback.Text = "";
            _labelFeedback.Refresh();
        }

        private void displayUserNameInput(OzHttpSession Session)
        {
            _loginNameToUseForSignin = "";
            _labelEnterUsername.Text = "E-mail or phone";
            _labelEnterUsername.Refresh();

            string EmailUsed;
            // The return value is ignored: if no non-empty email is stored, the box keeps its
            // current value, for example the feature default.
            Session.TryGetPersistentSessionData("ValmeNiaEmail", out EmailUsed);
            if (!String.IsNullOrEmpty(EmailUsed))
            {
                _textBoxLoginName.Value = EmailUsed;
            }
            _textBoxLoginName.CSS.Box.Display = BoxDisplay.Block;
            _textBoxLoginName.CSSUpdate();
            _textBoxLoginName.Refresh();

            // Focus on the name box is requested in every browser showing this page.
            ExecuteInAllBrowsers("SetFocus('" + _textBoxLoginName.ID + "');");

            _passwordBox.CSS.Box.Display = BoxDisplay.None;
            _passwordBox.CSSUpdate();
            _passwordBox.Refresh();

            // Step one shows a blue "Sign in" button, and displayPasswordInput switches it to a
            // green "Continue".
            _buttonContinue.Class = "OzBlueControlButton OzControlButton";
            _buttonContinue.Label = "Sign in";
            _buttonContinue.Refresh();
        }

        private void displayPasswordInput()
        {
            _labelEnterUsername.Text = "Enter your password";
            _labelEnterUsername.Refresh();

            _textBoxLoginName.CSS.Box.Display = BoxDisplay.None;
            _textBoxLoginName.CSSUpdate();
            _textBoxLoginName.Refresh();

            _passwordBox.CSS.Box.Display = BoxDisplay.Block;
            _passwordBox.CSSUpdate();
            // The password box is emptied each time step two is entered, so a password from an
            // earlier attempt is not resubmitted.
            _passwordBox.Value = "";
            _passwordBox.Refresh();

            ExecuteInAllBrowsers("SetFocus('" + _passwordBox.ID + "');");

            _buttonContinue.Class = "OzGreenControlButton OzControlButton";
            _buttonContinue.Label = "Continue";
            _buttonContinue.Refresh();
        }
    }
}
