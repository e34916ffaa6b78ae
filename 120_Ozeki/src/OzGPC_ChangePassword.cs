/*
 * Server-side password change form that sends a public RSA key to the browser in a hidden input
 * and decrypts the posted password fields with the matching key pair. Each render through IndexB
 * takes the current key, restores the input form, hides the success controls and clears the
 * message. For admin@localhost with the default password still set, it prefills and hides the
 * current-password box. A client action "Submit" runs three steps in order: decrypt, validate,
 * then ask every authentication provider to change the password. The password fields and _isValid
 * carry state between these steps within one action, and the kept provider result decides the
 * message shown, with the inputs hidden on success.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_ChangePassword : OzGPC_List
    {
        /// <summary>
        /// The key pair whose public half is placed in the hidden "pubkey" input and whose private
        /// half decrypts the submitted fields; IndexB reloads both together so they stay a matching
        /// pair.
        /// </summary>
        private OzRSAKeys _rsaKeyPair;
        /// <summary>
        /// Set by PasswordValidation and read by isInputValid in the same submit; reset to false on
        /// each render.
        /// </summary>
        private bool _isValid;

        /// <summary>
        /// Decrypted values from the latest submit; null when the field was not posted or
        /// decryption failed.
        /// </summary>
        private string _oldPassword;
        private string _newPassword;
        private string _newPassword2;

        private OzGPC_List _formContainer;
        private OzGPC_List _inputBoxContainer;
        private OzGPC_Label _title;
        private OzGPC_Label _submitResult;
        private OzGPC_PasswordBox _oldPasswordBox;
        private OzGPC_PasswordBox _newPasswordBox;
        private OzGPC_PasswordBox _confirmPasswordBox;
        private OzGPC_HiddenInput _pubKeyBox;
        private OzGPC_Button _submitBtn;
        private OzGPC_Button _okBtn;
        private OzGPC_Image _successfullyChangedImg;

        private const string GREEN_CONNECTED = "green_connected.png";
        /// <summary>
        /// Minimum new password length: "abc" is rejected as too short, "abcd" passes.
        /// </summary>
        private const int AT_LEAST_CHARACTERS = 4;

        /// <summary>
        /// Kept across submits; only the too-short message is ever cleared, and only when a long
        /// enough password arrives.
        /// </summary>
        private string validationError;

        protected override List<OzHtmlHead> HeadElements()
        {
            var result = base.HeadElements();

            // The hidden key input and the keyup and SendNewPass calls wired below expect these
            // scripts to be loaded in the page head.
            result.Add(new OzHtmlHead_Script("Login/RSA.min.js"));
            result.Add(new OzHtmlHead_CSS("LoginChangePassword.css"));
            result.Add(new OzHtmlHead_Script("LoginChangePassword.js"));

            return result;
        }

        public OzGPC_ChangePassword()
        {
            _isValid = false;

            Class += " changePasswordMenu";
            CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();

            CreateForm();
        }

        private void CreateForm()
        {
            // The key box gets the fixed ID "pubkey" so client script can find it regardless of
            // the generated IDs of other controls.
            _rsaKeyPair = OzFeatureEncryption.RSAKey;

            _pubKeyBox = new OzGPC_HiddenInput
            {
                Value = _rsaKeyPair.PublicKey,
                ID = "pubkey",
            };

            Add(_pubKeyBox);

            var container = new OzGPC_List();
            container.Orientation = OzListItemType.Vertical;
            container.ItemDistance = "5px";
            container.CSS.Box.MarginTop = "9px";
            container.CSSUpdate();

            container.Add(createTitle());
            container.Add(createHint());
            container.Add(createFormContainer());

            Add(container);
        }

        private OzGPC createTitle()
        {
            _title = new OzGPC_Label("Change password");
            _title.Class += " changePasswordTitle";
            return _title;
        }

        private OzGPC createHint()
        {
            return new OzGPC_Label("Please pick a strong password that is hard to guess");
        }

        private OzGPC createFormContainer()
        {
            createInputBoxContainer();

            _formContainer = new OzGPC_List();
            _formContainer.Class += " formContainer";
            _formContainer.Add(_inputBoxContainer);

            return _formContainer;
        }

        /// <summary>
        /// Controls are created before the container because it adds them by field; the Add order
        /// is the on-screen order, with the result label above the inputs.
        /// </summary>
        private void createInputBoxContainer()
        {
            createSubmitResult();
            createPasswordBoxes();
            createSubmitBtn();
            createSuccessfullyChangedImg();
            createOkButton();

            _inputBoxContainer = new OzGPC_List();
            _inputBoxContainer.Class += " inputBoxContainer";
            _inputBoxContainer.ItemDistance = "8px";
            _inputBoxContainer.Add(_submitResult);
            _inputBoxContainer.Add(_oldPasswordBox);
            _inputBoxContainer.Add(_newPasswordBox);
            _inputBoxContainer.Add(_confirmPasswordBox);
            _inputBoxContainer.Add(_submitBtn);
            _inputBoxContainer.Add(_successfullyChangedImg);
            _inputBoxContainer.Add(_okBtn);
        }

        private void createSubmitResult()
        {
            _submitResult = new OzGPC_Label("");
            _submitResult.Class += " submitResult";
        }

        private void createPasswordBoxes()
        {
            _oldPasswordBox = new OzGPC_PasswordBox("OldPasswordBox", "");
            _oldPasswordBox.Class += " passwordBox";
            _oldPasswordBox.Placeholder = "Current password";
            _oldPasswordBox.CSS.Box.MarginTop = "10px";

            _newPasswordBox = new OzGPC_PasswordBox("NewPasswordBox", "");
            _newPasswordBox.Class += " passwordBox";
            _newPasswordBox.Placeholder = "New password";

            _confirmPasswordBox = new OzGPC_PasswordBox("NewPasswordBox2", "");
            _confirmPasswordBox.Class += " passwordBox";
            _confirmPasswordBox.Placeholder = "Confirm new password";

            // All three boxes share one keyup handler, which gets the three box IDs and this
            // component's ID, the same arguments that SendNewPass receives.
            var keyupFunction = new OzJSFunction("CheckKeyUp(event,'" + _oldPasswordBox.ID + "', '" +
                                                 _newPasswordBox.ID + "', '" + _confirmPasswordBox.ID + "', '" + ID +
                                                 "');");

            _oldPasswordBox.JS.Script.OnKeyUp.Function = keyupFunction;
            _newPasswordBox.JS.Script.OnKeyUp.Function = keyupFunction;
            _confirmPasswordBox.JS.Script.OnKeyUp.Function = keyupFunction;
        }

        private void createSubmitBtn()
        {
            _submitBtn = new OzGPC_Button("Save");
            // Server-side keyup on this component runs SubmitForm, which asks the browsers to run
            // SendNewPass; a button click runs the same script directly in the browser.
            JS.OnKeyUp += SubmitForm;
            _submitBtn.Class += " submitBtn";
            _submitBtn.JS.Script.OnClick.Function.SendDefault = false;
            _submitBtn.JS.Script.OnClick.Function = new OzJSFunction("SendNewPass('" + _oldPasswordBox.ID + "', '" +
                                                                     _newPasswordBox.ID + "', '" + _confirmPasswordBox.ID +
                                                                     "', '" + ID + "');");
        }

        private void createSuccessfullyChangedImg()
        {
            _successfullyChangedImg = new OzGPC_Image(GREEN_CONNECTED);
            _successfullyChangedImg.Class += " successfullyChangedImg";
        }

        private void createOkButton()
        {
            _okBtn = new OzGPC_Button("Ok");
            _okBtn.Class += " submitBtn okBtn";
            _okBtn.JS.Script.OnClick.Function.SendDefault = false;
            _okBtn.JS.Script.OnClick.Function = new OzJSFunction("ToHomePage();");
        }

        /// <summary>
        /// Restores the form's input state on every render: the inputs are shown and the Ok button
        /// and image hidden, so a previous success screen does not persist. setupDefaultValues then
        /// runs before loadDefaultPassword, so the prefilled-admin layout (hidden old box, 30px
        /// margin, other title) overrides the normal defaults rather than being reset by them.
        /// </summary>
        public override void IndexB(OzHttpRequestParams request)
        {
            _rsaKeyPair = OzFeatureEncryption.RSAKey;
            _pubKeyBox.Value = _rsaKeyPair.PublicKey;

            _submitResult.Text = "";
            _isValid = false;
            // Messages default to red; only showSuccessfulMessage switches the colour to green.
            _submitResult.CSS.Color.Color = OzColor.Red;

            _okBtn.CSS.Box.Visibility = BoxVisibility.Hidden;
            _okBtn.CSSUpdate();

            _successfullyChangedImg.CSS.Box.Visibility = BoxVisibility.Hidden;
            _successfullyChangedImg.CSSUpdate();

            _oldPasswordBox.CSS.Box.Display = BoxDisplay.Initial;
            _oldPasswordBox.CSSUpdate();
            _newPasswordBox.CSS.Box.Display = BoxDisplay.Initial;
            _newPasswordBox.CSSUpdate();
            _confirmPasswordBox.CSS.Box.Display = BoxDisplay.Initial;
            _confirmPasswordBox.CSSUpdate();
            _submitBtn.CSS.Box.Display = BoxDisplay.Initial;
            _submitBtn.CSSUpdate();

            setupDefaultValues(request);

            loadDefaultPassword(request);

            base.IndexB(request);
        }

        /// <summary>
        /// Applies only to the admin@localhost session while the default password is still set; in
        /// every other case the normal change form from setupDefaultValues stays.
        /// </summary>
        private void loadDefaultPassword(OzHttpRequestParams request)
        {
            if (request.Session.UserID != "admin@localhost")
            {
                return;
            }

            if (!OzUserAdmin.Instance.IsDefaultPasswordSet())
            {
                return;
            }

            // The default password is kept in the hidden box's value. DecryptLocalVariables
            // substitutes this value when the posted old password decrypts to "_OzekiProtected_",
            // so the user only types the new password.
            _oldPasswordBox.Value = OzUserAdmin.Instance.GetDefaultPassword();
            _oldPasswordBox.CSS.Box.Display = BoxDisplay.None;
            _oldPasswordBox.CSSUpdate();

            _newPasswordBox.CSS.Box.MarginTop = "30px";
            _newPasswordBox.CSSUpdate();

            _newPasswordBox.SetFocus(request.Response);
            _title.Text = "Create password";
            _title.Refresh();
        }

        /// <summary>
        /// Each style is written only when it differs from the target. Because IndexB has just set
        /// Display to Initial, the Inline branch runs on every render, so focus lands on the
        /// current-password box unless loadDefaultPassword moves it afterwards.
        /// </summary>
        private void setupDefaultValues(OzHttpRequestParams request)
        {
            if (_newPasswordBox.CSS.Box.MarginTop != "8px")
            {
                _newPasswordBox.CSS.Box.MarginTop = "8px";
                _newPasswordBox.CSSUpdate();
            }

            if (_oldPasswordBox.CSS.Box.Display != BoxDisplay.Inline)
            {
                _oldPasswordBox.CSS.Box.Display = BoxDisplay.Inline;
                _oldPasswordBox.CSSUpdate();
                _oldPasswordBox.SetFocus(request.Response);
            }

            if (_title.Text != "Change password")
            {
                _title.Text = "Change password";
                _title.Refresh();
            }
        }

        /// <summary>
        /// Only a "ca" parameter equal to "Submit" starts decrypt, validate and submit in that
        /// order; every action, including a submit, is then passed to the base handler.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.RequestParamList.ContainsKey("ca") && (request.RequestParamList["ca"].Equals("Submit")))
            {
                var paramList = request.RequestParamList;
                DecryptLocalVariables(paramList);

                PasswordValidation(paramList);
                FormOnSubmit(request.Session);
            }

            base.OnClientActionReceived(request);
        }

        private void DecryptLocalVariables(Dictionary<string, string> paramList)
        {
            // Any decryption failure is swallowed. The fields are then left empty, so validation
            // rejects this submit.
            var decrypt = new OzRSAEncrypt(_rsaKeyPair);
            // Cleared first so that a field missing from this submit cannot reuse a value
            // decrypted in an earlier one.
            _oldPassword = null;
            _newPassword = null;
            _newPassword2 = null;
            try
            {
                if (paramList.ContainsKey("oldPassword"))
                {
                    _oldPassword = decrypt.DecryptJS(paramList["oldPassword"]);
                    // The marker value stands for the server-held prefill from loadDefaultPassword
                    // instead of a typed password.
                    if (_oldPassword == "_OzekiProtected_")
                    {
                        _oldPassword = _oldPasswordBox.Value;
                    }
                }
                if (paramList.ContainsKey("newPassword"))
                {
                    _newPassword = decrypt.DecryptJS(paramList["newPassword"]);
                }
                if (paramList.ContainsKey("newPassword2"))
                {
                    _newPassword2 = decrypt.DecryptJS(paramList["newPassword2"]);
                }
            }
            catch
            {
                _oldPassword = null;
                _newPassword = null;
                _newPassword2 = null;
            }
        }

        /// <summary>
        /// When isInputValid fails, it has already shown its message and no provider is called.
        /// </summary>
        private void FormOnSubmit(OzHttpSession session)
        {
            if (!isInputValid())
            {
                return;
            }

            lock (SYNC)
            {
                // The lock on SYNC covers every provider call and the result display, so two
                // submits on this component cannot interleave.
                var providers = OzAuthenticationProviderManager.Instance
                    .Select()
                    .Query();

                OzPasswordChangeResultWithUser best = null;

                // Every login provider is asked to change the password. A success or "not changed"
                // result replaces the kept one unless a success is already kept; otherwise only the
                // first result is kept. So a success is never overwritten by a later result.
                foreach (var provider in providers)
                {
                    var result = provider.ChangePassword(
                        session.UserID,
                        _newPassword,
                        _oldPassword);

                    // Example: results UserNotFound, PasswordNotChanged, then success keep
                    // UserNotFound, replace it with PasswordNotChanged, then with the success.
                    // Results success then PasswordNotChanged keep the success. Results
                    // PasswordChangeNotSupported then UserNotFound keep
                    // PasswordChangeNotSupported.
                    if (best == null ||
                        (best.Value != OzPasswordChangeResult.Name.PasswordChangedSuccessfully &&
                         (result.Value == OzPasswordChangeResult.Name.PasswordChangedSuccessfully ||
                          result.Value == OzPasswordChangeResult.Name.PasswordNotChanged)))
                    {
                        best = result;
                    }
                }

                // With no providers nothing is kept, so no message is set, but the label is still
                // refreshed below.
                if (best != null)
                {
                    displaySubmitResult(session, best);
                }
            }

            _submitResult.Refresh();
        }

        private void removePersistentLoginDetails(OzHttpSession session)
        {
            // Remember me was implemented at the front end.
            // The password change at the server have to clear the remebered login details from frontend.
            Page_Login.ForgetStoredUsers(session.UserID, session);
        }

        /// <summary>
        /// Returns true only on success, after clearing stored logins, showing the green message
        /// and hiding the inputs. The three other named results set a red message, and any other
        /// value leaves the previous text.
        /// </summary>
        private bool displaySubmitResult(OzHttpSession session, OzPasswordChangeResultWithUser resultUser)
        {
            var result = resultUser.Value;
            if (result == OzPasswordChangeResult.Name.PasswordChangedSuccessfully)
            {
                removePersistentLoginDetails(session);
                showSuccessfulMessage();
                hideInputForm();
                return true;
            }
            else if (result == OzPasswordChangeResult.Name.PasswordChangeNotSupported)
            {
                _submitResult.Text = "Password change is not supported.";
            }
            else if (result == OzPasswordChangeResult.Name.PasswordNotChanged)
            {
                _submitResult.Text = "Password not changed.";
            }
            else if (result == OzPasswordChangeResult.Name.UserNotFound)
            {
                _submitResult.Text = "User not found.";
            }

            return false;
        }

        /// <summary>
        /// RefreshStyle pushes the now-visible Ok button and image to the page; IndexB hides them
        /// again on the next render.
        /// </summary>
        private void showSuccessfulMessage()
        {
            _submitResult.Text = "The password was successfully modified.";
            _submitResult.CSS.Color.Color = OzColor.Green;

            _okBtn.CSS.Box.Visibility = BoxVisibility.Visible;
            _okBtn.RefreshStyle();

            _successfullyChangedImg.CSS.Box.Visibility = BoxVisibility.Visible;
            _successfullyChangedImg.RefreshStyle();
        }

        private void hideInputForm()
        {
            _oldPasswordBox.CSS.Box.Display = BoxDisplay.None;
            _oldPasswordBox.RefreshStyle();
            _newPasswordBox.CSS.Box.Display = BoxDisplay.None;
            _newPasswordBox.RefreshStyle();
            _confirmPasswordBox.CSS.Box.Display = BoxDisplay.None;
            _confirmPasswordBox.RefreshStyle();
            _submitBtn.CSS.Box.Display = BoxDisplay.None;
            _submitBtn.RefreshStyle();
        }

        /// <summary>
        /// Sends the same SendNewPass call the Save button uses to every browser showing this
        /// component.
        /// </summary>
        private void SubmitForm(object sender, OzAjaxUpdateArgs e)
        {
            ExecuteInAllBrowsers("SendNewPass('" + _oldPasswordBox.ID + "', '" + _newPasswordBox.ID + "', '" +
                                 _confirmPasswordBox.ID + "', '" + ID + "');");
        }

        /// <summary>
        /// Checks only the new password's length. Example: null or "abc" sets the too-short message
        /// and leaves _isValid false; "abcd" sets it true and clears a previous too-short message,
        /// but no other message.
        /// </summary>
        private void PasswordValidation(Dictionary<string, string> requestParamList)
        {
            _isValid = true;
            var atLeast4Result = false;
            if (_newPassword != null && _newPassword.Length >= AT_LEAST_CHARACTERS)
            {
                if (validationError == "The password is too short")
                {
                    validationError = "";
                }

                atLeast4Result = true;
            }
            else
            {
                validationError = "The password is too short";
            }

            _isValid &= atLeast4Result;
        }

        /// <summary>
        /// Checks run in order: validity, confirmation match, then difference from the old
        /// password. Example: "abcd" with confirmation "abce" fails as not matching. A null
        /// confirmation also fails the match, because Equals against null is false.
        /// </summary>
        private bool isInputValid()
        {
            if (!_isValid)
            {
                if (!string.IsNullOrEmpty(validationError))
                {
                    _submitResult.Text = validationError;
                }
                else
                {
                    _submitResult.Text = "The new password is not valid.";
                }

                _submitResult.Refresh();
                return false;
            }

            // _newPassword is non-null here, because _isValid true required a length of at least
            // four.
            if (!_newPassword.Equals(_newPassword2))
            {
                _submitResult.Text = "The passwords do not match.";
                _submitResult.Refresh();
                return false;
            }

            if (_newPassword.Equals(_oldPassword))
            {
                _submitResult.Text = "Don't use the old password.";
                _submitResult.Refresh();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The check is repeated inside the lock so that a second caller that waited on SYNC
        /// returns instead of disposing twice; the three held controls are disposed and nulled
        /// before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_formContainer != null)
                {
                    _formContainer.Dispose();
                    _formContainer = null;
                }

                if (_inputBoxContainer != null)
                {
                    _inputBoxContainer.Dispose();
                    _inputBoxContainer = null;
                }

                if (_submitResult != null)
                {
                    _submitResult.Dispose();
                    _submitResult = null;
                }

                base.Dispose();
            }
        }
    }
}
