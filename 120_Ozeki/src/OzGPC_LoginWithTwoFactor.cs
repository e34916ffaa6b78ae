/*
 * Hosts one login form at a time inside its model's container. It starts with the plain login form
 * and switches to a two-factor form when the host reports a two-factor challenge. Every swap goes
 * through ShowForm, which disposes the previous form, wires the new form's OnLoginRequested to be
 * raised again from this component, and copies StatusIndication and SubmitMode to it. Success and
 * failure results are forwarded to whichever form is current. Cancelling the two-factor form
 * brings back a new login form.
 */
using System;
using System.Collections.Generic;
using OzEventArgsExtension = Ozeki.OzEventArgsExtension;

namespace Ozeki
{
    [OzA_Model(typeof (OzGPC_LoginWithTwoFactor_Model), "LoginWithTwoFactor")]
    public class OzGPC_LoginWithTwoFactor : OzGPC_LoginForm_Base
    {
        private OzGPC_LoginForm_Base? _currentForm;

        private OzGPC_LoginWithTwoFactor_Model Model
        {
            get
            {
                return base.Model as OzGPC_LoginWithTwoFactor_Model;
            }
        }

        /// <summary>
        /// StatusIndication and SubmitMode are copied only when a form is shown. Values set after
        /// construction therefore reach only forms shown later, not this first login form.
        /// </summary>
        public OzGPC_LoginWithTwoFactor()
        {
            this.ShowFormLogin();
        }

        public override void LoginSuccess(OzAuthenticationResult authResult, OzHttpSession session)
        {
            _currentForm?.LoginSuccess(authResult, session);
        }

        public override void LoginFailed(OzAuthenticationResult authResult, OzHttpSession session)
        {
            _currentForm?.LoginFailed(authResult, session);
        }

        /// <summary>
        /// The session is not used here; the current form is replaced by a two-factor form built
        /// from the result and the providers.
        /// </summary>
        public override void TwoFactorRequired(
          OzAuthenticationResult authResult,
          OzHttpSession session,
          IReadOnlyList<OzTwoFactorProviderInfo> providers)
        {
            this.ShowFormTwoFactor(authResult, providers);
        }

        private void Form_OnLoginRequested(object sender, OzLoginEventArgs e)
        {
            this.CallOnLoginRequested(e);
        }

        private void ShowFormLogin()
        {
            this.ShowForm(new OzGPC_Login());
        }

        private void ShowFormTwoFactor(
          OzAuthenticationResult authenticationResult,
          IReadOnlyList<OzTwoFactorProviderInfo> providers)
        {
            this.ShowForm(new OzGPC_TwoFactorForm(authenticationResult, providers)
            {
                OnLoginCanceled = new Action(CancelLogin)
            });
        }

        private void CancelLogin()
        {
            ShowFormLogin();
        }


        private void ShowForm(OzGPC_LoginForm_Base form)
        {
            // The old form is disposed and unhooked first, so at most one form ever feeds requests
            // into this component.
            DisposeCurrentForm();
            form.OnLoginRequested += Form_OnLoginRequested;
            form.StatusIndication = this.StatusIndication;
            form.SubmitMode = this.SubmitMode;
            _currentForm = form;
            // The container is given the new form and then refreshed, so the page shows the swap.
            this.Model.Content.Content = _currentForm;
            this.Model.Content.Refresh();
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;
            // IsDisposed is checked again under SYNC, so two callers that both passed the first
            // check dispose the form only once.
            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;
                DisposeCurrentForm();
                base.Dispose();
            }
        }

        private void DisposeCurrentForm()
        {
            var form = _currentForm;
            if (form == null)
                return;
            // The handler is detached before disposal, so the released form can no longer raise
            // requests through this component.
            form.OnLoginRequested -= Form_OnLoginRequested;
            form.Dispose();
            _currentForm =   null;
            // The container is cleared so it holds no reference to the disposed form.
            this.Model.Content.Content = null;
        }
    }


    /// <summary>
    /// The model renders and indexes only its single container, which holds whichever form is
    /// current.
    /// </summary>
    public class OzGPC_LoginWithTwoFactor_Model : OzGPC_Model
    {
        public OzGPC_Container Content { get; set; }

        public OzGPC_LoginWithTwoFactor_Model()
        {
            this.Content = new OzGPC_Container();
        }

        public override string GetHTML(OzHttpRequestParams? req = null)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            OzGPC_Model.Append(stringBuilder, this.Content, req);

            return stringBuilder.ToString();
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return this.IndexChildren(this.Content, function);
        }
    }

}
