/*
 * Builds a two-step sign-up page. The first step is a personal-details form generated from a blank
 * OzValmeNia. The second is a security-questions form generated from OzSecurityQuestions, which
 * starts hidden. Submitting the details queues a background job that checks the e-mail with
 * OzValmeNia_WebClient, creates the account remotely, stores the e-mail in the session, registers
 * the account with OzValmeNiaManager and swaps in the second form. Submitting the questions sends
 * them for the account kept in _account. Every request resets the page to step one, and Cancel or
 * "Sign In..." hands control back to the owning Page_MyAccount.
 */
namespace Ozeki
{
    public class Page_CreateAccount : OzGPC_List_FullWidth
    {
        /// <summary>
        /// Used only to switch back to the sign-in view.
        /// </summary>
        private Page_MyAccount _owner;
        private OzGPC_Label _goToSignInPage;
        private OzGPC_GForm _personalDetailsForm;
        private OzGPC_Label _labelFeedback;
        private OzGPC_Label _labelHaveAnAccount;
        private OzGPC_GForm _securityQuestionsForm;
        /// <summary>
        /// Set only after the remote account creation succeeds; the security-questions step sends
        /// its data for this account.
        /// </summary>
        private OzValmeNia _account;

        /**
         * Constructor.
         */
        public Page_CreateAccount(Page_MyAccount owner)
        {
            _owner = owner;
            ItemDistance = "20px";

            // The call order sets the vertical order of the children: title, the two forms,
            // feedback, the "Already have an account?" text, then the link.
            addTitle();
            addPersonalDetailsForm();
            addSecuirtyQuestionsForm();
            addLabelFeedback();
            addLabelAlreadyHaveAnAccount();
            addGoToSigninPageButton();
        }

        private void addTitle()
        {
            OzGPC_List titleList = new OzGPC_List();
            titleList.Orientation = OzListItemType.Vertical;
            titleList.CSS.Box.Margin = "0 auto";
            titleList.CSSUpdate();

            OzGPC_Image titleImage = new OzGPC_Image("Ozeki3D.svg");
            titleImage.CSS.Box.Width = "64px";
            titleImage.CSSUpdate();
            titleList.Add(titleImage);

            OzGPC_Label title = new OzGPC_Label("Create Account");
            title.CSS.Text.FontSize = "48px";
            title.CSS.Text.FontWeight = OzFontWeight.Bold;
            title.CSS.Box.Padding = "20px";
            title.CSS.Color.Color = OzColor.Gray;
            title.CSSUpdate();
            titleList.Add(title);

            Add(titleList);
        }

        private void addPersonalDetailsForm()
        {
            OzGPC_List formList = new OzGPC_List();
            formList.CSS.Box.Margin = "0 auto";
            formList.CSSUpdate();

            var newAccount = new OzValmeNia();
            // The submitted, filled-in object comes back to the handler as e.Item.
            _personalDetailsForm = OzFormFactory.CreateForm(newAccount);
            _personalDetailsForm.OnSubmit += personalDeatilsForm_OnSubmit;
            _personalDetailsForm.OnCancel += ButtonGoToSigninPage_OnClick;

            formList.Add(_personalDetailsForm);
            Add(formList);
        }

        private void addSecuirtyQuestionsForm()
        {
            OzGPC_List formList = new OzGPC_List();
            formList.CSS.Box.Margin = "0 auto";
            formList.CSSUpdate();

            var securityQuestions = new OzSecurityQuestions();
            _securityQuestionsForm = OzFormFactory.CreateForm(securityQuestions);
            _securityQuestionsForm.OnSubmit += securityQeustionsForm_OnSubmit;
            _securityQuestionsForm.OnCancel += ButtonGoToSigninPage_OnClick;
            // The form stays hidden until the details step succeeds.
            _securityQuestionsForm.CSS.Box.Display = BoxDisplay.None;
            _securityQuestionsForm.CSSUpdate();

            formList.Add(_securityQuestionsForm);
            Add(formList);
        }

        private void addLabelFeedback()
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

        private void addLabelAlreadyHaveAnAccount()
        {
            _labelHaveAnAccount = new OzGPC_Label("Already have an account?");
            _labelHaveAnAccount.CSS.Text.FontSize = "12px";
            _labelHaveAnAccount.CSS.Text.TextDecorationColor = OzColor.Gray;
            _labelHaveAnAccount.CSS.Box.Margin = "0 auto";
            _labelHaveAnAccount.CSS.Box.PaddingTop = "20px";
            _labelHaveAnAccount.CSS.Box.PaddingBottom = "10px";
            _labelHaveAnAccount.CSSUpdate();
            Add(_labelHaveAnAccount);
        }

        private void addGoToSigninPageButton()
        {
            _goToSignInPage = new OzGPC_Label("Sign In...");
            _goToSignInPage.CSS.Color.Color = OzColor.Blue;
            _goToSignInPage.CSS.Box.Margin = "0 auto";
            _goToSignInPage.CSSUpdate();

            // The click script is set up before the server-side OnClick handler is attached, so
            // the plain label works as a link to the sign-in view.
            _goToSignInPage.JS.InitScript(OzScriptType.OnClick);
            _goToSignInPage.JS.OnClick += ButtonGoToSigninPage_OnClick;

            Add(_goToSignInPage);
        }

        private void ButtonGoToSigninPage_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _owner.DisplaySignIn();
        }

        /**
         * Dispose Method.
         */
        public override void Dispose()
        {
            // Handlers are removed from the link and the details form before they are disposed,
            // and both are disposed before base.Dispose.
            disposeGoToSigninPageButton();
            disposeForm();
            base.Dispose();
        }

        private void disposeGoToSigninPageButton()
        {
            // The field is cleared after disposal, so this guard makes a second Dispose call skip
            // this part.
            if (_goToSignInPage == null)
            {
                return;
            }

            if (_goToSignInPage.JS != null)
            {
                _goToSignInPage.JS.OnClick -= ButtonGoToSigninPage_OnClick;
            }

            _goToSignInPage.Dispose();
            _goToSignInPage = null;
        }

        private void disposeForm()
        {
            if (_personalDetailsForm == null)
            {
                return;
            }

            _personalDetailsForm.OnSubmit -= personalDeatilsForm_OnSubmit;
            _personalDetailsForm.OnCancel -= ButtonGoToSigninPage_OnClick;
            _personalDetailsForm.Dispose();
            _personalDetailsForm = null;
        }

        /**
         * Handle HTTP Requests.
         */
        public override void IndexB(OzHttpRequestParams r)
        {
            // Each request clears old feedback and shows step one again, so reloading in the
            // middle of sign-up starts over at the details form.
            clearFeedbackLabel();
            showForm();
            base.IndexB(r);
        }

        private void clearFeedbackLabel()
        {
            _labelFeedback.Text = "";
            _labelFeedback.Refresh();
        }

        private void showForm()
        {
            hideSecurityQuestionsForm();
            // showForm hides the security form first, so only one of the two forms is ever visible
            // after it runs.
            _personalDetailsForm.CSS.Box.Display = BoxDisplay.Block;
            _personalDetailsForm.CSSUpdate();
            _personalDetailsForm.Refresh();

            _labelHaveAnAccount.CSS.Box.Display = BoxDisplay.Block;
            _labelHaveAnAccount.CSSUpdate();
            _labelHaveAnAccount.Refresh();
        }

        private void hidePersonalDeailsForm()
        {
            _personalDetailsForm.CSS.Box.Display = BoxDisplay.None;
            _personalDetailsForm.CSSUpdate();
            _personalDetailsForm.Refresh();

            // The "Already have an account?" text hides with the details form, while the "Sign
            // In..." link stays visible.
            _labelHaveAnAccount.CSS.Box.Display = BoxDisplay.None;
            _labelHaveAnAccount.CSSUpdate();
            _labelHaveAnAccount.Refresh();
        }

        private void showSecurityQuestionsForm()
        {
            _securityQuestionsForm.CSS.Box.Display = BoxDisplay.Block;
            _securityQuestionsForm.CSSUpdate();
            _securityQuestionsForm.Refresh();
        }

        private void hideSecurityQuestionsForm()
        {
            _securityQuestionsForm.CSS.Box.Display = BoxDisplay.None;
            _securityQuestionsForm.CSSUpdate();
            _securityQuestionsForm.Refresh();
        }

        private void securityQeustionsForm_OnSubmit(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            _labelFeedback.Text = "";
            _labelFeedback.Refresh();

            var securityQuestions = e.Item as OzSecurityQuestions;
            log(LogLevel.Info, "Setting secuirty questions " + securityQuestions.ToString());
            // The remote call runs on a background thread so the submit handler returns at once.
            // Results reach the page through log and the show and hide methods.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("Page_CreateAccount/securityQeustionsForm_OnSubmit",
                () =>
                {
                    createSecurityQuestions(e, securityQuestions);
                });
        }

        private void createSecurityQuestions(OzAjaxUpdateArgs_WithItem e, OzSecurityQuestions securityQuestions)
        {
            // Locking on this serializes the job with createAccount, which is where _account is
            // set.
            lock (this)
            {
                string errorMessage;

                // On success the form is hidden. On failure it stays visible for another try, and
                // the error goes to the feedback label through log.
                if (OzValmeNia_WebClient.Instance.AccountSetSecurityQuestions(_account, securityQuestions, out errorMessage))
                {
                    log(LogLevel.Information, "Account successfully created for " + _account.ToString());
                    hideSecurityQuestionsForm();
                }
                else
                {
                    log(LogLevel.Information, "Security questions update error. " + errorMessage);
                }
            }
        }

        private void personalDeatilsForm_OnSubmit(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            _labelFeedback.Text = "";
            _labelFeedback.Refresh();

            var account = e.Item as OzValmeNia;

            log(LogLevel.Info, "Creating account " + account.ToString());
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("Page_CreateAccount/form_OnSubmit",
                () =>
                {
                    createAccount(e, account);
                });
        }

        private void createAccount(OzAjaxUpdateArgs_WithItem e, OzValmeNia account)
        {
            lock (this)
            {
                // If the submitted form left RSAKeys empty, the shared key from
                // OzFeatureEncryption is used before the account is sent.
                if (account.RSAKeys == null)
                {
                    account.RSAKeys = OzFeatureEncryption.RSAKey;
                }

                string errorMessage;
                if (!canCreateAccount(account, out errorMessage))
                {
                    log(LogLevel.Error, errorMessage);
                    return;
                }

                // This calls the two-argument overload, which performs the remote creation. The
                // existence check above runs first, and either failure logs and leaves step one
                // showing.
                if (!createAccount(account, out errorMessage))
                {
                    log(LogLevel.Error, errorMessage);
                    return;
                }

                // The e-mail is kept in persistent session data under "ValmeNiaEmail"; this is not
                // the "ValmeNiaID" key the header label and Page_MyAccount read.
                e.Session.AddOrUpdatePersistentSessionData("ValmeNiaEmail", account.Email);
                OzValmeNiaManager.Instance.Add(account);
                // _account is set and the step switch happens only after every remote call has
                // succeeded.
                _account = account;
                hidePersonalDeailsForm();
                showSecurityQuestionsForm();
            }
        }

        /// <summary>
        /// Maps the three possible outcomes. AccountDoesNotExist returns true with an empty
        /// message. AccountExists returns false with a fixed message. Any other result returns
        /// false with the web client's own message.
        /// </summary>
        private bool canCreateAccount(OzValmeNia accountToCreate, out string errorMessage)
        {
            string goMessage;
            var accountExists = OzValmeNia_WebClient.Instance.AccountExists(accountToCreate.Email, out goMessage);

            if (accountExists == AccountExistResult.AccountDoesNotExist)
            {
                errorMessage = "";
                return true;
            }

            if (accountExists == AccountExistResult.AccountExists)
            {
                errorMessage = "Account already exists";
                return false;
            }

            errorMessage = goMessage;
            return false;
        }

        /// <summary>
        /// Wraps AccountCreate so its message comes back as errorMessage; on success the message is
        /// empty.
        /// </summary>
        private bool createAccount(OzValmeNia accountToCreate, out string errorMessage)
        {
            string goMessage;

            if (OzValmeNia_WebClient.Instance.AccountCreate(accountToCreate, out goMessage))
            {
                errorMessage = "";
                return true;
            }

            errorMessage = goMessage;
            return false;
        }

        /// <summary>
        /// Every message, including success messages, replaces the feedback label text and is also
        /// sent to the ValmeNia log source.
        /// </summary>
        private void log(LogLevel logLevel, string message)
        {
            _labelFeedback.Text = message;
            _labelFeedback.Refresh();
            OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, logLevel, message);
        }
    }
}
