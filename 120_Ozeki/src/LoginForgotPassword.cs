using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Handles requests that are generated when a user clicks the "Forgot Password" button and enters their email address.
    /// An event is triggered containing the entered email address.
    /// </summary>
    public class ForgotPasswordEventArgs : OzAjaxUpdateArgs
    {
        public string Email { get; set; }

        public ForgotPasswordEventArgs(OzHttpRequestParams request, string email) : base(request)
        {
            Email = email;
        }
    }

    [OzA_Model(typeof( OzGPC_LoginForgotPassword_Model),"LoginForgotPassword.html")]
    public class OzGPC_LoginForgotPassword : OzGPC
    {
        public new OzGPC_LoginForgotPassword_Model Model
        {
            get { return base.Model as OzGPC_LoginForgotPassword_Model; }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>() { new OzHtmlHead_CSS("Resources/LoginForgotPassword/LoginForgotPassword.css") };
        }

        /// <summary>
        /// Indicates the request generated when a user clicks the "Forgot Password" button and enters an email address. This event carries information about the entered email address.
        /// </summary>
        public event EventHandler<ForgotPasswordEventArgs> OnEmailSend;

        public OzGPC_LoginForgotPassword()
        {
            // The label starts empty, so the page shows no status until an email is submitted.
            Model.StatusLabel = new OzGPC_Label(String.Empty);
        }

        /// <summary>
        /// Manages the communication between the client-side and the server-side.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Requests without an email parameter are ignored.
            if (request.RequestParamList.ContainsKey("email"))
            {
                string email = request.RequestParamList["email"];
                // The confirmation text is set before the event is raised, so it shows regardless
                // of what the handlers do.
                string message = "We sent an e-mail to " + email + ". Please check your emails.";
                Model.StatusLabel.Text = message;

                ForgotPasswordEventArgs fpa = new ForgotPasswordEventArgs(request, email);
                // Refresh pushes the new label text to the client.
                Model.StatusLabel.Refresh();
                OnEmailSend.Raise(this, fpa);
            }
        }

    }

    public class OzGPC_LoginForgotPassword_Model : OzGPC_Model
    {
        /// <summary>
        /// The label element in this which may be set by the openrable class.
        /// </summary>
        public OzGPC_Label StatusLabel { get; set; }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Only the status label is indexed as a child.
            return base.IndexChildren(StatusLabel, function);
        }
    }



    public class Page_LoginForgotPassword : OzGPC_Container
    {
        public Page_LoginForgotPassword()
        {
            OzGPC_LoginForgotPassword loginForgot = new OzGPC_LoginForgotPassword();
            // This aligns the form to the top and centers it horizontally.
            this.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;
            this.CSS.Box.JustifyContent = BoxJustifyContent.Center;
            this.CSSUpdate();
            this.Content = loginForgot;


        }
    }
}
