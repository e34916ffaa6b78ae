/*
 * A two-step lost-password page: it first asks for an e-mail address, then shows the account's two
 * security questions with answer boxes and a new password typed twice. The constructor builds
 * every control once, and IndexB resets the form to the e-mail step on each page load, refilling
 * the e-mail from the persistent session. The Continue button has one handler, which picks the
 * step from whether the login box is displayed. The e-mail step looks up the account on a
 * background job and switches the form to the questions; the second step sends the answers and the
 * new password to the web client. Progress, errors and results appear in the feedback label and
 * are also written to the log.
 */
using Ozeki.Ext.Account;
using System;

namespace Ozeki
{
    public class Page_ForgotPassword : OzGPC_List_FullWidth
    {
        /// <summary>
        /// Page that hosts this one; the sign-in button and displaySignIn hand control back to it
        /// through DisplaySignIn.
        /// </summary>
        private Page_MyAccount _owner;

        /// <summary>
        /// Heading at the top of the form box; each display method rewrites its text to title the
        /// step being shown.
        /// </summary>
        OzGPC_Label _labelEnterUsername;
        OzGPC_TextBox _textBoxLoginName;

        /// <summary>
        /// The question labels start hidden, and displayPasswordResetForm fills their text from the
        /// downloaded security questions.
        /// </summary>
        OzGPC_Label _labelQuestion1;
        OzGPC_TextBox _answerBox1;

        OzGPC_Label _labelQuestion2;
        OzGPC_TextBox _answerBox2;

        OzGPC_Label _labelEnterPassword;
        OzGPC_PasswordBox _newPassword1;
        OzGPC_PasswordBox _newPassword2;

        /// <summary>
        /// One button serves every step: the display methods change its class and label, and
        /// ContinuePasswordRetrieval_OnClick decides what a click does.
        /// </summary>
        OzGPC_Button _buttonContinue;

        OzGPC_Button _buttonSignIn;
        /// <summary>
        /// Added outside _containerBox, so messages stay visible even when hideNewPasswordInput
        /// hides the whole form.
        /// </summary>
        OzGPC_Label _labelFeedback;
        OzGPC_Label _labelInstruction;
        /// <summary>
        /// Bordered box that holds every form step; the display methods show or hide its children
        /// to switch steps.
        /// </summary>
        OzGPC_List _containerBox;
        OzGPC_List _contactDetails;
        OzGPC_TextBox _fullName;
        OzGPC_PhoneNumberEditor _phoneNumber;

        /// <summary>
        /// Account name the password change applies to. It is emptied on each page load and set
        /// only after a successful security-question lookup.
        /// </summary>
        String _loginNameToUseForSignin ;
        String _authCodePrefix;

        public Page_ForgotPassword(Page_MyAccount owner)
        {
            _owner = owner;
            ItemDistance = "20px";
            addTitle();
            addEnterEmailForm();
            addFeedback();
            addSignInButton();
        }

        private void addTitle()
        {
            OzGPC_List box = new OzGPC_List();
            box.Orientation = OzListItemType.Vertical;
            box.CSS.Box.Margin = "0 auto";
            box.CSSUpdate();

            OzGPC_Image boxImage = new OzGPC_Image("Ozeki3D.svg");
            boxImage.CSS.Box.Width = "64px";
            boxImage.CSSUpdate();
            box.Add(boxImage);

            OzGPC_Label boxTitle = new OzGPC_Label("Lost password");
            boxTitle.CSS.Text.FontSize = "48px";
            boxTitle.CSS.Text.FontWeight = OzFontWeight.Bold;
            boxTitle.CSS.Box.Padding = "20px";
            boxTitle.CSS.Color.Color = OzColor.Red;
            boxTitle.CSSUpdate();

            box.Add(boxTitle);
            Add(box);
        }

        private void addEnterEmailForm()
        {
            // Children are added in on-screen order. The question, answer and password controls
            // start hidden, and displayUserNameInput sets the rest before the page is shown.
            _containerBox = new OzGPC_List();
            AddBorderBox(_containerBox);
            _containerBox.Add( createEmailLabel() );
            _containerBox.Add( createTextBoxLoginName() );
            _containerBox.Add(createQuestion1Label());
            _containerBox.Add(createSecurityAnswer1());
            _containerBox.Add(createQuestion2Label());
            _containerBox.Add(createSecurityAnswer2());
            _containerBox.Add(createEnterPasswordLabel());
            _containerBox.Add(createNewPasswordBox1());
            _containerBox.Add(createNewPasswordBox2());
            _containerBox.Add(createContactDetails());
            _containerBox.Add( createButtonContinue() );    
            _containerBox.Add(createLabelExtraInfo());
            Add(_containerBox);
        }


        private OzGPC createEmailLabel()
        {
            _labelEnterUsername = new OzGPC_Label("E-mail");
            _labelEnterUsername.Bold = true;
            _labelEnterUsername.SocketLinkEnabled = true;
            _labelEnterUsername.CSS.Text.FontSize = "18px";
            _labelEnterUsername.CSSUpdate();
            return _labelEnterUsername;
        }

        private OzGPC createTextBoxLoginName()
        {
            _textBoxLoginName = new OzGPC_TextBox("StoreLoginName", "", "");
            _textBoxLoginName.CSS.Box.Width = "400px";
            _textBoxLoginName.CSS.Text.FontSize = "30px";
            _textBoxLoginName.CSSUpdate();
            _textBoxLoginName.SocketLinkEnabled = true;
            return _textBoxLoginName;
        }

        private OzGPC createLabelExtraInfo()
        {
            // Starts empty; each display method writes the instruction text for its step here.
            _labelInstruction = new OzGPC_Label();
            return _labelInstruction;
        }

        private OzGPC createButtonContinue()
        {
            _buttonContinue = new OzGPC_Button("Continue");
            _buttonContinue.Class = "OzOrangeControlButton OzControlButton";
            _buttonContinue.CSS.Box.Width = "400px";
            _buttonContinue.CSSUpdate();
            // Attached once here and detached in disposeContinueButton before the button is
            // disposed.
            _buttonContinue.JS.OnClick += ContinuePasswordRetrieval_OnClick;
            _buttonContinue.SocketLinkEnabled = true;
            return _buttonContinue;
        }

        private OzGPC createQuestion1Label()
        {
            _labelQuestion1 = new OzGPC_Label("Question1");
            _labelQuestion1.Bold = true;
            _labelQuestion1.SocketLinkEnabled = true;
            _labelQuestion1.CSS.Color.Color = OzColor.OrangeRed;
            // Stays hidden until displayPasswordResetForm shows it together with the question
            // text.
            _labelQuestion1.CSS.Box.Display = BoxDisplay.None;
            _labelQuestion1.CSSUpdate();
            return _labelQuestion1;
        }
        private OzGPC createSecurityAnswer1()
        {
            _answerBox1 = new OzGPC_TextBox("Answer1", "", "");
            _answerBox1.CSS.Box.Display = BoxDisplay.None;
            _answerBox1.CSS.Box.Width = "400px";
            _answerBox1.CSS.Text.FontSize = "30px";
            _answerBox1.CSSUpdate();
            return _answerBox1;
        }
        private OzGPC createQuestion2Label()
        {
            _labelQuestion2 = new OzGPC_Label("Question2");
            _labelQuestion2.Bold = true;
            _labelQuestion2.SocketLinkEnabled = true;
            _labelQuestion2.CSS.Box.Display = BoxDisplay.None;
            _labelQuestion2.CSS.Color.Color = OzColor.OrangeRed;
            _labelQuestion2.CSSUpdate();
            return _labelQuestion2;
        }
        private OzGPC createSecurityAnswer2()
        {
            _answerBox2 = new OzGPC_TextBox("Answer2", "", "");
            _answerBox2.CSS.Box.Display = BoxDisplay.None;
            _answerBox2.CSS.Box.Width = "400px";
            _answerBox2.CSS.Text.FontSize = "30px";
            _answerBox2.CSSUpdate();
            return _answerBox2;
        }
        private OzGPC createEnterPasswordLabel()
        {
            _labelEnterPassword = new OzGPC_Label("Please enter your new password twice");
            _labelEnterPassword.Bold = true;
            _labelEnterPassword.SocketLinkEnabled = true;
            _labelEnterPassword.CSS.Box.Display = BoxDisplay.None;
            _labelEnterPassword.CSSUpdate();
            return _labelEnterPassword;
        }

        private OzGPC createNewPasswordBox1()
        {
            // Value is read directly by processNewPasswordSubmit and compared with _newPassword2.
            _newPassword1 = new OzGPC_PasswordBox("NewPassword1", "");
            _newPassword1.CSS.Box.Display =  BoxDisplay.None;
            _newPassword1.CSS.Box.Width = "400px";
            _newPassword1.CSS.Text.FontSize = "30px";
            _newPassword1.CSSUpdate();
            return _newPassword1;
        }
        private OzGPC createNewPasswordBox2()
        {
            _newPassword2 = new OzGPC_PasswordBox("NewPassword2", "");
            _newPassword2.CSS.Box.Display =  BoxDisplay.None;
            _newPassword2.CSS.Box.Width = "400px";
            _newPassword2.CSS.Text.FontSize = "30px";
            _newPassword2.CSSUpdate();
            return _newPassword2;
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

        private OzGPC createContactDetails()
        {
            // Contact block: a two-row table with a caption cell and an editor cell for full name
            // and mobile phone.
            _contactDetails = new OzGPC_List();
            _contactDetails.Orientation = OzListItemType.Horizontal;

            _fullName = new OzGPC_TextBox();
            _fullName.CSS.Text.FontSize = "18px";
            _fullName.CSS.Box.Width = "100%";
            _fullName.CSS.Text.TextDecorationColor = OzColor.Blue;
            _fullName.CSSUpdate();

            _phoneNumber = new OzGPC_PhoneNumberEditor();
            // MaxWidth is cleared on both the inner phone box and the editor, so the 100% width
            // can fill the table cell.
            _phoneNumber.Model.PhoneBox.CSS.Box.MaxWidth = "none";
            _phoneNumber.Model.PhoneBox.CSSUpdate();
            _phoneNumber.CSS.Box.Width = "100%";
            _phoneNumber.CSS.Box.MaxWidth = "none";
            _phoneNumber.CSS.Text.FontSize = "18px";
            _phoneNumber.CSS.Text.TextDecorationColor = OzColor.Blue;
            _phoneNumber.CSSUpdate();

            OzGPC_Table contactDetailsTable = new OzGPC_Table();
            contactDetailsTable.CSS.Box.Width = "403px";
            contactDetailsTable.CSSUpdate();
            OzGPC_TableRow row1 = new OzGPC_TableRow();
            row1.AddTableData("Full name:");
            row1.AddTableData(_fullName);
            contactDetailsTable.AddRow(row1);
            OzGPC_TableRow row2 = new OzGPC_TableRow();
            row2.AddTableData("Mobile phone:");
            row2.AddTableData(_phoneNumber);
            contactDetailsTable.AddRow(row2);

            _contactDetails.Add(contactDetailsTable);
            return _contactDetails;
        }

        private void addSignInButton()
        {
            // Added after the feedback label, outside the form box, so it stays visible whatever
            // step is shown.
            _buttonSignIn = new OzGPC_Button("Open login form");
            _buttonSignIn.Class = "OzGrayControlButton OzControlButton";
            _buttonSignIn.CSS.Box.Width = "400px";
            _buttonSignIn.CSS.Box.Margin = "0 auto";
            _buttonSignIn.CSSUpdate();
            _buttonSignIn.JS.OnClick += SignIn_OnClick;
            Add(_buttonSignIn);
        }

        /// <summary>
        /// Returns to the login form through the owner page.
        /// </summary>
        private void SignIn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _owner.DisplaySignIn();
        }

        /// <summary>
        /// Gives any control the centred, 500px-wide, rounded, gray-bordered card look with 40px
        /// padding. The settings take effect through the final CSSUpdate, so a caller that changes
        /// CSS afterwards needs another CSSUpdate.
        /// </summary>
        public static void AddBorderBox(OzGPC box)
        {
            box.CSS.Box.Width = "500px";
            box.CSS.Border.Width = "1px";
            box.CSS.Border.Style = OzBorderStyle.Solid;
            box.CSS.Border.Color = OzColor.DarkGray;
            box.CSS.Border.Radius = "10px";
            box.CSS.Box.Margin = "0 auto";
            box.CSS.Box.Padding = "40px";
            box.CSSUpdate();
        }

        /// <summary>
        /// Unhooks and disposes both buttons before base.Dispose releases the rest of the page.
        /// </summary>
        public override void Dispose()
        {
            disposeContinueButton();
            disposeCreateAccountButton();
            base.Dispose();
        }

        private void disposeContinueButton()
        {
            // The early return on null, plus clearing the field at the end, means a second call
            // does nothing for this button.
            if (_buttonContinue == null)
            {
                return;
            }
            // Detaching only when JS exists avoids touching a missing script object during
            // teardown.
            if (_buttonContinue.JS != null)
            {
                _buttonContinue.JS.OnClick -= ContinuePasswordRetrieval_OnClick;
            }
            _buttonContinue.Dispose();
            _buttonContinue = null;
        }

        private void disposeCreateAccountButton()
        {
            if (_buttonSignIn == null)
            {
                return;
            }
            if (_buttonSignIn.JS != null)
            {
                // Detaches the handler attached in addSignInButton, so the released button no
                // longer references this page.
                _buttonSignIn.JS.OnClick -= SignIn_OnClick;
            }
            _buttonSignIn.Dispose();
            _buttonSignIn = null;
        }

        private void ContinuePasswordRetrieval_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Clears the feedback label first, so a message from an earlier click is not left
            // beside the new result.
            clearFeedbackLabel();
            // Only displayUserNameInput sets the login box to Block, and displayPasswordResetForm
            // sets it to None. So the first click after a page load runs the lookup, and clicks
            // after a successful lookup submit the new password.
            if (_textBoxLoginName.CSS.Box.Display == BoxDisplay.Block)
            {
                processLoginNameSubmit(e);
            }
            else
            {
                processNewPasswordSubmit(e);
            }
        }

        private void processLoginNameSubmit(OzAjaxUpdateArgs e)
        {
            string loginName = CyneTraStrings.Trim(_textBoxLoginName.Value);
            if (String.IsNullOrEmpty(loginName))
            {
                log(LogLevel.Error, "Please provide your email address.");
                return;
            }
            // Shown in the feedback label while the background lookup runs.
            log(LogLevel.Error, "Looking up account in appstore " + loginName);
            // The lookup runs as a background job, so the click returns at once. The lambda
            // captures e and the trimmed login name for the job.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                "Page_CreateAccount/form_OnSubmit",
                () =>
                findAccountAndDownloadSecuirtyQuestions(e, loginName));
        }

        private void findAccountAndDownloadSecuirtyQuestions(OzAjaxUpdateArgs e, string loginName)
        {
            // Locking on the page lets only one lookup at a time update its shared fields and
            // controls, for example after two quick clicks.
            lock (this)
            {
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, "Account lookup started for " + loginName);
                OzSecurityQuestions result;
                string errorMessage;
                // Returns false with errorMessage set on failure; on success, result carries the
                // two question texts.
                bool success = OzValmeNia_WebClient.Instance.AccountDownloadSecurityQuestions(loginName, out result, out errorMessage);
                if (!success)
                {
                    // On failure the form stays on the e-mail step, with the error in the feedback
                    // label.
                    log(LogLevel.Error, errorMessage);
                    return;
                }
                // Stored in the persistent session so displayUserNameInput can prefill the e-mail
                // on the next visit.
                e.Session.AddOrUpdatePersistentSessionData("ValmeNiaEmail", loginName);
                // Records the account that processNewPasswordSubmit will update; this is set only
                // on this success path.
                _loginNameToUseForSignin = loginName;
                displayPasswordResetForm(result);
                // Clears the "Looking up account" text left from processLoginNameSubmit.
                clearFeedbackLabel();
            }
        }

        /// <summary>
        /// Every message the page shows goes through here: it sets and refreshes the feedback
        /// label, then writes the same text to the log source at the given level.
        /// </summary>
        private void log(LogLevel logLevel, string message)
        {
            _labelFeedback.Text = message;
            _labelFeedback.Refresh();
            OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, logLevel, message);
        }

        private void processNewPasswordSubmit(OzAjaxUpdateArgs e)
        {
            string answer1 = _answerBox1.Value;
            string answer2 = _answerBox2.Value;
            string newPasswd1 = _newPassword1.Value;
            string newPasswd2 = _newPassword2.Value;
            // The only local check is that the two boxes are equal. For example, "secret1" and
            // "secret2" stop here with the mismatch message and send nothing to the server.
            if (newPasswd1 != newPasswd2)
            {
                log(LogLevel.Error, "Error! The two passwords do not match.");
                return;
            }
            // Unlike the lookup, this update runs directly in the click handler.
            log(LogLevel.Error, "Changing password for " + _loginNameToUseForSignin + "...");
            string errorMessage;
            // Sends the account name from the lookup, both raw answers and the new password;
            // errorMessage is filled on failure.
            bool success = OzValmeNia_WebClient.Instance.AccountPasswordUpdate(_loginNameToUseForSignin, answer1, answer2, newPasswd1, out errorMessage);
            if (!success)
            {
                // The form stays on the question step, so the user can correct the answers and
                // click again.
                log(LogLevel.Error, errorMessage);
                return;
            }

            // The form is left as it is; the sign-in button below remains the way back to the
            // login form.
            log(LogLevel.Error, "Password successfully updated.");
        }


        private void displaySignIn()
        {
            _owner.DisplaySignIn();
        }

        /// <summary>
        /// Resets to the e-mail step before base.IndexB runs, so the page is served in that state
        /// on every request.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            displayUserNameInput(r.Session);
            base.IndexB(r);
        }

        /// <summary>
        /// Each control gets CSSUpdate followed by Refresh, so the new display state reaches the
        /// browser.
        /// </summary>
        private void displayUserNameInput(OzHttpSession Session)
        {
            _containerBox.CSS.Box.Display = BoxDisplay.Block;
            _containerBox.CSSUpdate();
            _containerBox.Refresh();

            // Emptied so that an account looked up on an earlier visit cannot be targeted before a
            // new lookup succeeds.
            _loginNameToUseForSignin = "";
            _labelEnterUsername.Text = "E-mail";
            _labelEnterUsername.Refresh();

            string storedEmail;
            // The box is overwritten only when the session holds a non-empty e-mail; otherwise it
            // keeps its current value.
            Session.TryGetPersistentSessionData("ValmeNiaEmail", out storedEmail);
            if(!String.IsNullOrEmpty(storedEmail))
            {
                _textBoxLoginName.Value = storedEmail;
            }
            // Setting Block here routes the next Continue click to processLoginNameSubmit.
            _textBoxLoginName.CSS.Box.Display = BoxDisplay.Block;
            _textBoxLoginName.CSSUpdate();
            _textBoxLoginName.Refresh();

            _labelQuestion1.CSS.Box.Display = BoxDisplay.None;
            _labelQuestion1.CSSUpdate();
            _labelQuestion1.Refresh();
            _answerBox1.CSS.Box.Display = BoxDisplay.None;
            _answerBox1.CSSUpdate();
            _answerBox1.Refresh();
            _labelQuestion2.CSS.Box.Display = BoxDisplay.None;
            _labelQuestion2.CSSUpdate();
            _labelQuestion2.Refresh();
            _answerBox2.CSS.Box.Display = BoxDisplay.None;
            _answerBox2.CSSUpdate();
            _answerBox2.Refresh();
            _labelEnterPassword.CSS.Box.Display = BoxDisplay.None;
            _labelEnterPassword.CSSUpdate();
            _labelEnterPassword.Refresh();
            _newPassword1.CSS.Box.Display = BoxDisplay.None;
            _newPassword1.CSSUpdate();
            _newPassword1.Refresh();
            _newPassword2.CSS.Box.Display = BoxDisplay.None;
            _newPassword2.CSSUpdate();
            _newPassword2.Refresh();

            // The contact table is hidden in this step, along with all question, answer and
            // password controls above.
            _contactDetails.CSS.Box.Display = BoxDisplay.None;
            _contactDetails.CSSUpdate();
            _contactDetails.Refresh();

            // A blue "Retrieve lost password" button marks the e-mail step;
            // displayPasswordResetForm turns it green.
            _buttonContinue.Class = "OzBlueControlButton OzControlButton";
            _buttonContinue.Label = "Retrieve lost password";
            _buttonContinue.Refresh();

            _labelInstruction.Text = "Please provide your e-mail address to retrieve your lost password. If you cannot remember your e-mail address you can create a new account.";
            _labelInstruction.Refresh();
            clearFeedbackLabel();
        }

        /// <summary>
        /// Switches the form to the question step, using the two texts from the lookup result as
        /// question labels.
        /// </summary>
        private void displayPasswordResetForm(OzSecurityQuestions questions)
        {
            _containerBox.CSS.Box.Display = BoxDisplay.Block;
            _containerBox.CSSUpdate();
            _containerBox.Refresh();

            _labelEnterUsername.Text = "Password reset with security questions";
            _labelEnterUsername.Refresh();

            // Hiding the login box is what sends later Continue clicks to
            // processNewPasswordSubmit.
            _textBoxLoginName.CSS.Box.Display = BoxDisplay.None;
            _textBoxLoginName.CSSUpdate();
            _textBoxLoginName.Refresh();

            _labelQuestion1.Text = questions.Question1;
            _labelQuestion1.CSS.Box.Display = BoxDisplay.Block;
            _labelQuestion1.CSSUpdate();
            _labelQuestion1.Refresh();
            _answerBox1.CSS.Box.Display = BoxDisplay.Block;
            _answerBox1.CSSUpdate();
            _answerBox1.Refresh();
            _labelQuestion2.Text = questions.Question2;
            _labelQuestion2.CSS.Box.Display = BoxDisplay.Block;
            _labelQuestion2.CSSUpdate();
            _labelQuestion2.Refresh();
            _answerBox2.CSS.Box.Display = BoxDisplay.Block;
            _answerBox2.CSSUpdate();
            _answerBox2.Refresh();
            _labelEnterPassword.CSS.Box.Display = BoxDisplay.Block;
            _labelEnterPassword.CSSUpdate();
            _labelEnterPassword.Refresh();
            _newPassword1.CSS.Box.Display = BoxDisplay.Block;
            _newPassword1.CSSUpdate();
            _newPassword1.Refresh();
            _newPassword2.CSS.Box.Display = BoxDisplay.Block;
            _newPassword2.CSSUpdate();
            _newPassword2.Refresh();


            // Only the contact table stays hidden; the questions, both answers and both password
            // boxes are shown.
            _contactDetails.CSS.Box.Display = BoxDisplay.None;
            _contactDetails.CSSUpdate();
            _contactDetails.Refresh();

            _buttonContinue.Class = "OzGreenControlButton OzControlButton";
            _buttonContinue.Label = "Continue";
            _buttonContinue.Refresh();

            _labelInstruction.Text = "Please enter the answers to your security questions and your new password.";
            _labelInstruction.Refresh();
            clearFeedbackLabel();
        }

        /// <summary>
        /// Shows the two password boxes and hides the login box, the first answer box and the
        /// contact table. It leaves the question labels, the second answer box and the password
        /// label as the previous step set them.
        /// </summary>
        private void displayNewPasswordInput()
        {
            _containerBox.CSS.Box.Display = BoxDisplay.Block;
            _containerBox.CSSUpdate();
            _containerBox.Refresh();

            _labelEnterUsername.Text = "Enter your new password twice";
            _labelEnterUsername.Refresh();

            _textBoxLoginName.CSS.Box.Display = BoxDisplay.None;
            _textBoxLoginName.CSSUpdate();
            _textBoxLoginName.Refresh();

            _answerBox1.CSS.Box.Display = BoxDisplay.None;
            _answerBox1.CSSUpdate();
            _answerBox1.Refresh();

            _newPassword1.CSS.Box.Display = BoxDisplay.Block;
            _newPassword1.CSSUpdate();
            _newPassword1.Refresh();

            _newPassword2.CSS.Box.Display = BoxDisplay.Block;
            _newPassword2.CSSUpdate();
            _newPassword2.Refresh();

            _contactDetails.CSS.Box.Display = BoxDisplay.None;
            _contactDetails.CSSUpdate();
            _contactDetails.Refresh();

            // With the login box hidden, a click on this button goes to processNewPasswordSubmit.
            _buttonContinue.Class = "OzGreenControlButton OzControlButton";
            _buttonContinue.Label = "Set new password";
            _buttonContinue.Refresh();

            _labelInstruction.Text = "Please pick a strong password. Include special characters, and make sure it is longer than 6 characters.";
            _labelInstruction.Refresh();
            clearFeedbackLabel();
        }

        /// <summary>
        /// Shows the contact table and hides the login box, the first answer box and both password
        /// boxes. The other question controls keep the display the previous step gave them.
        /// </summary>
        private void displayContactDetailsInput()
        {
            _containerBox.CSS.Box.Display = BoxDisplay.Block;
            _containerBox.CSSUpdate();
            _containerBox.Refresh();

            _labelEnterUsername.Text = "Please confirm your contact details";
            _labelEnterUsername.Refresh();

            _textBoxLoginName.CSS.Box.Display = BoxDisplay.None;
            _textBoxLoginName.CSSUpdate();
            _textBoxLoginName.Refresh();

            _answerBox1.CSS.Box.Display = BoxDisplay.None;
            _answerBox1.CSSUpdate();
            _answerBox1.Refresh();

            _newPassword1.CSS.Box.Display = BoxDisplay.None;
            _newPassword1.CSSUpdate();
            _newPassword1.Refresh();

            _newPassword2.CSS.Box.Display = BoxDisplay.None;
            _newPassword2.CSSUpdate();
            _newPassword2.Refresh();

            _contactDetails.CSS.Box.Display = BoxDisplay.Block;
            _contactDetails.CSSUpdate();
            _contactDetails.Refresh();

            // The login box is hidden here too, so a click on this button also goes to
            // processNewPasswordSubmit.
            _buttonContinue.Class = "OzOrangeControlButton OzControlButton";
            _buttonContinue.Label = "Update contact details";
            _buttonContinue.Refresh();

            _labelInstruction.Text = "Your original contact details were encrypted with your old password. Now, that your password is lost, they cannot be retrieved. Please provide your full name and phone number again!";
            _labelInstruction.Refresh();
            clearFeedbackLabel();
        }

        /// <summary>
        /// Hides the whole form box; the feedback label and sign-in button stay visible because
        /// they sit outside it.
        /// </summary>
        private void hideNewPasswordInput()
        {
            _containerBox.CSS.Box.Display = BoxDisplay.None;
            _containerBox.CSSUpdate();
            _containerBox.Refresh();
        }

        /// <summary>
        /// Empties the feedback label and pushes the change to the browser without writing anything
        /// to the log.
        /// </summary>
        private void clearFeedbackLabel()
        {
            _labelFeedback.Text = "";
            _labelFeedback.Refresh();
        }
    }
}
