/*
 * Implements IMAP LOGIN. AppendCommandParams splits out the user and password, strips their quotes
 * and passes them to the session's Auth handler, then records the outcome in Session.CurrentState.
 * GetResponseSafe depends only on that state: it returns NO [AUTHENTICATIONFAILED] when the state
 * is NotAuthenticated, and otherwise OK with the authenticated capability list.
 */
using System;
using System.Text;

namespace Ozeki
{
    internal class OzImapCommand_Login : OzImapCommand
    {
        public override void AppendCommandParams(string commandParams)
        {
            // Parameters with no space, or with more than one space (a password containing a
            // space, for instance), return without authenticating and leave CurrentState
            // unchanged.
            if (!commandParams.Contains(" "))
            {
                return;
            }

            var parts = commandParams.Split(' ');
            if (parts.Length > 2)
            {
                return;
            }

            string user = CyneTraStrings.GetWithoutSurroundingQuotes(parts[0]);
            string pass = CyneTraStrings.GetWithoutSurroundingQuotes(parts[1]);
            this.handleIn_AuthenticationRequest(user, pass);
        }

		protected override string GetResponseSafe()
		{
            var sb = new StringBuilder();
            sb.Append(this.Tag + " ");       
            if (this.Session.CurrentState == OzImapStateType.NotAuthenticated)
            {
                sb.Append("NO [AUTHENTICATIONFAILED] Authentication failed." + "\r\n");
            }
            else 
            {
                var authenticatedCapabilites = OzImapCommand_Capability.AuthenticatedCapabilites();
                sb.Append("OK [CAPABILITY " + authenticatedCapabilites + "] Logged in." + "\r\n");
            }
            return sb.ToString();
        }

        protected void handleIn_AuthenticationRequest(string user, string pass)
        {
            // A user name containing "@" is reduced by GetUsername before the login request.
            if (user.Contains("@"))
            {
                user = CyneTraStrings.GetUsername(user);
            }

            var args = this.Session.Auth.CallOnLoginRequest(user, pass, this.Session.LayerAboveToTheTop);
                
            // A missing result counts as a failure, and the reason is logged only when a result
            // exists.
            if (args.Result == null || args.Result.Status != OzAuthenticationStatus.Passed)
            {
                OzLogger.Log(this.Session.LogSource, LogLevel.Info, "Login failed for user " + user + "." +
                    (args.Result == null ? "" : "Reason: " + args.Result.ErrorMessage));
                this.Session.CurrentState = OzImapStateType.NotAuthenticated;
                return;
            }

            OzLogger.Log(this.Session.LogSource, LogLevel.Debug, "Successful login for user " + user + ".");

            this.Session.CurrentState = OzImapStateType.Authenticated;
		}
	}
}
