/*
 * Handles LOGIN and supplies the credential check that AUTHENTICATE inherits.
 * handleIn_AuthenticationRequest asks the session's authenticator and moves the session to
 * Authenticated or back to NotAuthenticated. GetResponseSafe then derives the tagged reply purely
 * from that state, so any path that skips the check replies NO while the session is
 * unauthenticated.
 */
using System;
using System.Text;

namespace Ozeki
{
    /// <summary>Stores the parameters and returns the response of the LOGIN IMAP command.</summary>
    class OzImapCommand_Login : OzImapCommand
    {
        public override void AppendCommandParams(string commandParams)
        {
            if (! commandParams.Contains(" "))
            {
                return;
            }
            // Exactly two space-separated words are accepted: "bob" secret gives user bob and
            // password secret. A quoted value containing a space splits into more parts, and then
            // no check is made.
            string[] userPass = commandParams.Split(new char[] {' '});
            if (userPass.Length > 2)
            {
                return;
            }
            string user = CyneTraStrings.GetWithoutSurroundingQuotes(userPass[0]);
            string pass = CyneTraStrings.GetWithoutSurroundingQuotes(userPass[1]);
            handleIn_AuthenticationRequest(user, pass);
        }
        
        protected override string GetResponseSafe()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Tag + " ");
            if (Session.CurrentState == OzImapStateType.NotAuthenticated)
            {
                sb.Append("NO [AUTHENTICATIONFAILED] Authentication failed.\r\n");
            }
            else
            {
                sb.Append("OK [CAPABILITY " + OzImapCommand_Capability.AuthenticatedCapabilites() + "] Logged in.\r\n");
            }
            return sb.ToString();
        }
        
        /// <summary>Handles the authentication request of the IMAP client.</summary>
        protected void handleIn_AuthenticationRequest(string user, string pass)
        {
            // Names containing @ are passed through CyneTraStrings.GetUsername before the lookup.
            if (user.Contains("@"))
            {
                user = CyneTraStrings.GetUsername(user);
            }
            OzAuthenticationRequestSynchronized result = Session.Auth.CallOnLoginRequest(user, pass, Session.LayerAboveToTheTop);
            // A null result counts as failure, and the error log adds the reason only when a
            // result exists.
            if (result.Result == null || result.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                OzLogger.Log(Session.LogSource, LogLevel.Error, "Login failed for user " + user + "." + (result.Result == null ? "" : "Reason: " + result.Result.ErrorMessage));
                Session.CurrentState = OzImapStateType.NotAuthenticated;
                return;
            }
            OzLogger.Log(Session.LogSource, LogLevel.Trace, "Successful login for user " + user + ".");
            Session.CurrentState = OzImapStateType.Authenticated;
        }
    }
}
