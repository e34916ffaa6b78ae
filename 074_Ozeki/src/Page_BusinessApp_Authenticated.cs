/*
 * Puts a content control behind a login form. It starts on the login form and switches to the
 * content when login succeeds or when the session already holds an "Applogin_Username" value. A
 * global logout switches it back, but only if the logout names the same session and user. An enum
 * field records which view is shown, so each display method swaps and refreshes only on an actual
 * change.
 */
using System;

namespace Ozeki
{
   public class Page_BusinessApp_Authenticated : OzGPC_Container
   {
      private Page_BusinessApp_Authenticated.OzCurrentContent _currentContent;
      private OzGPC _content;
      private Page_BusinessApp_Login _loginForm;
      private string _currentUser;
      private OzHttpSession _currentSession;

      /// <summary>
      /// contentType must derive from OzGPC and have a parameterless constructor. _currentContent
      /// is preset to Content so that the check in displayLoginForm does not skip the first switch
      /// to the login form.
      /// </summary>
      public Page_BusinessApp_Authenticated(Type contentType, OzAuthenticationProvider authprovider)
      {
         this.setup();
         this._content = (OzGPC)Activator.CreateInstance(contentType);
         this._loginForm = new Page_BusinessApp_Login();
         this._loginForm.AuthenticationProvider = authprovider;
         this._loginForm.OnLoginSuccess += this._loginForm_OnLoginSuccess;
         this._currentContent = Page_BusinessApp_Authenticated.OzCurrentContent.Content;
         OzGPC_BusinessApp_UserLogout.OnGlobalLogout += this.OzGPC_Appuser_Display_OnGlobalLogout;
         this.displayLoginForm();
      }

      private void setup()
      {
         this.CSS.Box.Width = "100%";
         this.CSS.Box.Height = "100%";
         this.CSSUpdate();
      }

      private void OzGPC_Appuser_Display_OnGlobalLogout(
        object sender,
        OzEventArgs<OzHttpSession, string> e)
      {
         // Logouts for other sessions or users are ignored. The session is compared by reference.
         if (e.Item1 != this._currentSession || e.Item2 != this._currentUser)
            return;
         this.displayLoginForm();
      }

      private void _loginForm_OnLoginSuccess(
        object sender,
        OzEventArgs<OzHttpSession, string> e)
      {
         this._currentSession = e.Item1;
         this._currentUser = e.Item2;
         this.displayContent();
      }

      /// <summary>
      /// When the session has no stored username, the login form is shown and base.IndexB is not
      /// called. Otherwise the stored user and session are taken over before the content is shown.
      /// </summary>
      public override void IndexB(OzHttpRequestParams r)
      {
         object obj;
         if (!r.Session.GetSessionData("Applogin_Username", out obj))
         {
            this.displayLoginForm();
         }
         else
         {
            this._currentUser = (string)obj;
            this._currentSession = r.Session;
            this.displayContent();
            base.IndexB(r);
         }
      }

      private void displayLoginForm()
      {
         if (this._currentContent == Page_BusinessApp_Authenticated.OzCurrentContent.Login)
            return;
         this._currentContent = Page_BusinessApp_Authenticated.OzCurrentContent.Login;
         this.Content = this._loginForm;
         this.Refresh();
      }

      private void displayContent()
      {
         if (this._currentContent == Page_BusinessApp_Authenticated.OzCurrentContent.Content)
            return;
         this._currentContent = Page_BusinessApp_Authenticated.OzCurrentContent.Content;
         this.Content = this._content;
         this.Refresh();
      }

      public override void Dispose()
      {
         // The logout event is static, so removing the handler stops it from keeping this page
         // referenced and calling into it after disposal.
         OzGPC_BusinessApp_UserLogout.OnGlobalLogout -= this.OzGPC_Appuser_Display_OnGlobalLogout;
         base.Dispose();
      }

      private enum OzCurrentContent
      {
         Login,
         Content,
      }
   }
}
