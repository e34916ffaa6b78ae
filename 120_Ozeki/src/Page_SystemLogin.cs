/*
 * Hosts the system login screen and reacts to its login, success and logout events. The login
 * component is built once per page, from a configured factory or a default Page_Login, and its
 * events are wired at that moment. A successful login turns the request into a user@domain ID,
 * passes it to the authentication feature and sends the browser home. Logout either sends the
 * default-password admin to password setup, or resets the session, clears it from session
 * containers across the site map and answers with a redirecting HTML page.
 */
using Newtonsoft.Json;
using Ozeki.Libs.Rest;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Ozeki
{
	public class Page_SystemLogin : OzGPC_Container
	{
		private IOzLoginPage _loginPage;

		public Page_SystemLogin()
		{
			SocketLinkEnabled = true;
		}

		public override OzHttpRespPage Index(OzHttpRequestParams r)
		{
			Content = createLoginPage(r);
			return base.Index(r);
		}

		private OzGPC createLoginPage(OzHttpRequestParams r)
		{
			// Returns the cached component, so later requests neither create a new one nor
			// subscribe the handlers again.
			if (_loginPage != null) return _loginPage as OzGPC;
			_loginPage = createLoginGPC(r);
			_loginPage.OnLoginRequest += _loginPage_OnLoginRequest;
			_loginPage.OnLoginSuccess += handle_OnSuccessfulLogin;
			_loginPage.OnLogout += hangle_OnLogout;
			return _loginPage as OzGPC;
		}
		
		protected IOzLoginPage createLoginGPC(OzHttpRequestParams r)
		{
			if (OzFeatureAuthentication.LoginFormGPCType == null) return new Page_Login("SystemLogin");
			// A factory that throws is ignored and the default login page is used instead.
			try { return OzFeatureAuthentication.LoginFormGPCType.Invoke(r); }
			catch { }
			return new Page_Login("SystemLogin");
		}

		private void _loginPage_OnLoginRequest(object? sender, OzEventArgs<OzHttpSession, string> e)
		{
			var host = e.Item1;
			var username = e.Item2;
			OzLogger.Log(OzFeatureAuthentication.Instance.LogSource, LogLevel.Info, $"Login request from GUI. User: {username}. Endpoint: {host.RemoteNetworkId}.");
		}

		private void handle_OnSuccessfulLogin(object? sender, OzEventArgs<OzAuthenticationResult, OzHttpSession> e)
         {
            var Result = e.Item1;
            var session = e.Item2;
            string userid = determineUserID(Result, session);

            OzFeatureAuthentication.Instance.processSuccessfulGuiLogin(userid, session, Result.Provider, Result);
            redirectBrowserToHome(session);
         }

         private string determineUserID(OzAuthenticationResult Result, OzHttpSession session)
         {
            // Examples: username "bob@corp" keeps UserID as is; username "bob" with domain "corp"
            // gives UserID + "@corp"; with no domain it gives UserID + "@localhost".
            string userid = Result.Request.Username.Contains("@") ? Result.Request.UserID : !string.IsNullOrEmpty(Result.Request.Domain) ? Result.Request.UserID + "@" + Result.Request.Domain : Result.Request.UserID + "@localhost";
            string domain = CyneTraStrings.GetDomain(userid);
            string username = CyneTraStrings.GetUsername(userid);
            // If the built ID still has no domain part, it is rebuilt from its username part plus
            // @localhost.
            if (string.IsNullOrEmpty(domain)) userid = username + "@localhost";

            return userid;
         }

		private void redirectBrowserToHome(OzHttpSession session)
		{
			string homeURL = "/?a=Home";
			if (session.IsOurEmbeddedBrowser()) homeURL += "&command=RequestLoginNotification";
			homeURL += CyneTraStrings.NoCacheRandomString();
			string script = "window.location.href='" + homeURL + "';";
			// The redirect script goes through the socket link first; only if that returns false
			// is it run through the session.
			if (Socket.Execute(script, session)) return;
			session.Execute(script);
		}

		private void hangle_OnLogout(object? sender, OzEventArgs<OzHttpRequestParams> e) { handleLogoutRequest(e.Item); }

		private void handleLogoutRequest(OzHttpRequestParams r)
		{
			// When the admin must set a password, logout stops here: the session is not reset and
			// the browser goes to the password page instead.
			if (redirectBrowserToChangePassword(r)) return;
			logLogout(r.Session.UserID);
			string? notifJS;
			notifyEmbeddedBrowser(r, out notifJS);
			OzHttpSessionManager.Instance.ResetSession(r.Session);
			resetSessionContainers(r.Session.ID);
			redirectBrowserToHomeAfterLogout(r, notifJS);
		}

      private bool notifyEmbeddedBrowser(OzHttpRequestParams r, out string? notifJS)
      {
         notifJS = null;
         // No notification is built when the request carries a Username parameter or the session
         // is not our embedded browser.
         if (r.RequestParamList.ContainsKey("Username")) return false;
         if (!r.Session.IsOurEmbeddedBrowser()) return false;
         var b = new OzBCM_SuccessfulLogout(r.Session.UserID, r.Session.Domain);
         notifJS = b.EncodeToJS();
         return true;
      }

      private void logLogout(string userid)
		{
			if (string.IsNullOrEmpty(userid)) return;
			OzLogger.Log(OzFeatureAuthentication.Instance.LogSource, LogLevel.Info, $"User logged out from GUI. {userid}");
		}

        private bool redirectBrowserToChangePassword(OzHttpRequestParams r)
        {
            // Only the admin@localhost account is checked, and only while the default password is
            // set.
            if (r.Session.UserID != "admin@localhost") return false;

            if (!OzUserAdmin.Instance.IsDefaultPasswordSet()) return false;

            string criticalMessage = CyneTraStrings.UrlEncode("Please setup a password so you can log back in the future!");
            var psURL = $"/Help/?a=Password&Info={criticalMessage}{CyneTraStrings.NoCacheRandomString()}";
            r.Context.Response.AddHeader("Location", psURL);
            r.Session.Execute("window.location = '" + psURL + "'");
            return true;
        }

        private void redirectBrowserToHomeAfterLogout(OzHttpRequestParams req, string? notifJS)
		{
			// The response is rewritten as a 200 HTML page with an empty cookie collection; its
			// script runs the embedded-browser notification, if any, then navigates home with a
			// cache-busting suffix.
			req.Context.Response.Cookies = new System.Net.CookieCollection();
			req.Context.Response.StatusCode = 200;
			req.Context.Response.ContentType = "text/html";
			OzHttpSessionManager.Instance.FindOrCreateSession(req.Context);
			OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.Info, "Successful logout. Redirecting user to login page.");

			var sb = new System.Text.StringBuilder();
			sb.AppendLine("<!DOCTYPE html>");
			sb.AppendLine("<html>");
			sb.AppendLine("<body>");
			sb.AppendLine("<script>");
			if (!string.IsNullOrEmpty(notifJS))
			{
				sb.AppendLine(notifJS);
			}
			sb.AppendLine("window.location.href='/?a=Home" + CyneTraStrings.NoCacheRandomString() + "';");
			sb.AppendLine("</script>");
			sb.AppendLine("</body>");
			sb.AppendLine("</html>");

			using (var sw = new System.IO.StreamWriter(req.Context.Response.OutputStream))
			{
				sw.Write(sb.ToString());
				sw.Flush();
			}
			req.Context.Response.Close();
		}

		private void resetSessionContainers(String sessionID)
		{
			clearNode(OzSiteMap.Instance, sessionID);
		}

		private void clearNode(OzGSN gsn, String sessionID)
		{
			// The node named Login and everything below it are skipped.
			if (gsn.Name == "Login") return;
			// Components and child nodes are each handled in parallel, and an exception from one
			// item is swallowed so the others still run.
			Parallel.ForEach(gsn.GetComponents(), part =>
			{
				try { cleanSessionContainerPart(part, sessionID); }
				catch { }
			});

			Parallel.ForEach(gsn.Children, child =>
			{
				try { clearNode(child, sessionID); }
				catch { }
			});
		}

		private void cleanSessionContainerPart(OzGPC part, string sessionID)
		{
			var container = part as OzGPC_SessionContainer;
			if (container == null) return;
			container.RemoveSession(sessionID);
		}
	}
}
