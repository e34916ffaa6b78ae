/*
 * Acts as a container that swaps its Content between the sign-in page, the create-account page and
 * a page shown after sign-in, tracking the choice in currentPage. It starts on sign-in. On each
 * request, IndexB drops the state back to SignIn when the session has no "ValmeNiaID". While in
 * SignIn, it asks OzValmeNiaManager for the session's account. A found account has its logout and
 * login-failed events watched, is logged in, and gets either the post-sign-in page or a redirect.
 * Login requests from the sign-in page are re-raised as OnLoginRequested, and login results are
 * passed back to that page.
 */
using System;

namespace Ozeki
{
    public class Page_MyAccount : OzGPC_Container, IOzLoginPage
    {
        public event EventHandler<OzLoginEventArgs> OnLoginRequested;
        public event EventHandler<OzEventArgs<OzAuthenticationResult, OzHttpSession>> OnLoginSuccess;
        public event EventHandler<OzEventArgs<OzHttpSession, string>> OnLoginRequest;
        public event EventHandler<OzEventArgs<OzHttpRequestParams>> OnLogout;

        private enum Pages
        {
            SignIn,
            Details,
            CreateAccount,
            Forgot
        }

        /// <summary>
        /// The account the post-sign-in page was built for; it decides whether that page can be
        /// reused.
        /// </summary>
        private OzValmeNia _signedInAccount;
        private OzGPC _createAccount;
        private Page_SignIntoStore _signInPage;
        private OzGPC _pageAfterSignIn;
        private OzGPC _forgotPassword;
        private Type _pageTypeAfterSignIn;
        private Pages currentPage;
        private object[] _pageTypeParams;
        private string _urlToCallAfterSignin;
        /// <summary>
        /// The account whose OnLogout and OnLoginFailed events are currently subscribed.
        /// </summary>
        private OzValmeNia _currentAccount;
        /// <summary>
        /// True while the sign-in view is showing, so DisplayDetailsIfLoggedIn does not rebuild it
        /// when no account is found.
        /// </summary>
        private bool _isLoginFormDisplayed;

        public OzGPC StatusIndication { get; set; }

        /// <summary>
        /// Constructors chain down to the parameterless one, so the sign-in view is set up before
        /// any field below is assigned.
        /// </summary>
        public Page_MyAccount(Type pageTypeAfterSignIn, object[] pageTypeParams)
            : this(pageTypeAfterSignIn)
        {
            _pageTypeParams = pageTypeParams;
        }

        public Page_MyAccount(Type pageTypeAfterSignIn)
            : this()
        {
            _pageTypeAfterSignIn = pageTypeAfterSignIn;
        }

        public Page_MyAccount(string urlToCallAfterSignin)
            : this()
        {
            _urlToCallAfterSignin = urlToCallAfterSignin;
        }

        public Page_MyAccount()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();

            DisplaySignIn();
        }

        public void DisplaySignIn()
        {
            _isLoginFormDisplayed = true;
            currentPage = Pages.SignIn;
            // The sign-in page is created and subscribed once, then reused on every later visit.
            if (_signInPage == null)
            {
                _signInPage = new Page_SignIntoStore(this);
                _signInPage.OnLoginRequested += _signInPage_OnLoginRequested;
            }
            this.Content = _signInPage;
            this.Refresh();
        }

        public void DisplayCreateAccount()
        {
            currentPage = Pages.CreateAccount;
            if (_createAccount == null)
            {
                _createAccount = new Page_CreateAccount(this);
            }
            this.Content = _createAccount;
            this.Refresh();
        }

        public void DisplayPageAfterSignIn(OzHttpRequestParams r, OzValmeNia account)
        {
            _isLoginFormDisplayed = false;
            // A configured URL takes priority: the response is redirected and no page is built.
            if (navigateToUrlAfterSignIn(r))
            {
                return;
            }

            CreatePageAfterSignIn(account);
        }

        private bool navigateToUrlAfterSignIn(OzHttpRequestParams r)
        {
            if (string.IsNullOrEmpty(_urlToCallAfterSignin))
            {
                return false;
            }

            r.Response.NavigateTo(_urlToCallAfterSignin);
            return true;
        }

        public void CreatePageAfterSignIn(OzValmeNia account)
        {
            currentPage = Pages.Details;
            // The comparison is by reference. A different account disposes the old page, while the
            // same account keeps the existing instance.
            if (_pageAfterSignIn != null && _signedInAccount != account)
            {
                _pageAfterSignIn.Dispose();
                _pageAfterSignIn = null;
            }

            _signedInAccount = account;

            if (_pageAfterSignIn == null)
            {
                // There are three cases. With no type, a Page_AccountDetails is built for the
                // account. With a type but no params, its parameterless constructor is used.
                // Otherwise the constructor matching _pageTypeParams is used. The as-cast yields
                // null if the created object is not an OzGPC.
                if (_pageTypeAfterSignIn == null)
                {
                    _pageAfterSignIn = new Page_AccountDetails(account);
                }
                else if (_pageTypeParams == null)
                {
                    _pageAfterSignIn = Activator.CreateInstance(_pageTypeAfterSignIn) as OzGPC;
                }
                else
                {
                    _pageAfterSignIn = Activator.CreateInstance(_pageTypeAfterSignIn, _pageTypeParams) as OzGPC;
                }
            }

            // The content is set and refreshed only when it actually changes.
            if (this.Content != _pageAfterSignIn)
            {
                this.Content = _pageAfterSignIn;
                this.Refresh();
            }
        }

        void _signInPage_OnLoginRequested(object sender, OzLoginEventArgs e)
        {
            CallOnLoginRequest(e);
        }

        public void CallOnLoginRequest(OzLoginEventArgs args)
        {
            OnLoginRequested.Raise(this, args);
        }

        public void LoginFailed(OzAuthenticationResult Result, OzHttpSession session)
        {
            _signInPage.LoginFailed(Result, session);
        }

        /// <summary>
        /// Passes a successful login on to the sign-in page.
        /// </summary>
        /// <param name="Result">The result of the authentication.</param>
        /// <param name="session">The session to log in.</param>
        public void LoginSuccess(OzAuthenticationResult Result, OzHttpSession session)
        {
            _signInPage.LoginSuccess(Result, session);
        }

        /**
         * Handle HTTP Requests.
         */
        public override void IndexB(OzHttpRequestParams r)
        {
            // Without a "ValmeNiaID" in the session the state falls back to SignIn, which lets the
            // next step re-check the account.
            checkAccountLoginStatus(r);
            DisplayDetailsIfLoggedIn(r);
            base.IndexB(r);
        }

        private void checkAccountLoginStatus(OzHttpRequestParams r)
        {
            string id;
            if (!r.Session.TryGetPersistentSessionData("ValmeNiaID", out id)
                || string.IsNullOrEmpty(id))
            {
                currentPage = Pages.SignIn;
            }
        }

        public void DisplayDetailsIfLoggedIn(OzHttpRequestParams r)
        {
            // After a successful sign-in the state is Details, so the lookup is skipped until
            // checkAccountLoginStatus resets it.
            if (currentPage != Pages.SignIn)
            {
                return;
            }

            OzValmeNia a = OzValmeNiaManager.Instance.FindAccount(r.Session);

            // The same account is already attached, so there is nothing to redo.
            if (_currentAccount != null && _currentAccount == a)
            {
                return;
            }

            if (_currentAccount != null)
            {
                detachCurrentAccount();
                _currentAccount = null;
            }

            if (a == null)
            {
                // With no account and sign-in already showing, re-rendering is skipped.
                if (_isLoginFormDisplayed)
                {
                    return;
                }

                DisplaySignIn();
                return;
            }

            _currentAccount = a;
            subscribeEvents();

            // Events are subscribed before Login is called, so the handlers are already attached
            // when it runs.
            a.Login();
            DisplayPageAfterSignIn(r, a);
        }

        private void detachCurrentAccount()
        {
            unsubscribeEvents();
        }

        private void subscribeEvents()
        {
            _currentAccount.OnLogout += _currentAccount_OnLogout;
            // Logout and login failure share one handler, which drops the account and returns to
            // the sign-in view.
            _currentAccount.OnLoginFailed += _currentAccount_OnLogout;
        }

        private void unsubscribeEvents()
        {
            _currentAccount.OnLogout -= _currentAccount_OnLogout;
            _currentAccount.OnLoginFailed -= _currentAccount_OnLogout;
        }

        void _currentAccount_OnLogout(object sender, EventArgs e)
        {
            _currentAccount = null;
            DisplaySignIn();
        }
    }
}
