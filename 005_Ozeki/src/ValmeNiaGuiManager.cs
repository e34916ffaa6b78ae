/*
 * Builds the account details GUI. Page_AccountDetails is a client-side navigation panel with one
 * page for each type listed in OzFeatureValmeNia.AccountDetailsGuiPagesTypes.
 * Page_AccountDetailsSnapin is a container that rebuilds its content whenever the session's
 * account changes.
 */
using System;

namespace Ozeki
{
    public class Page_AccountDetails : OzGPC_NavigationPanelWithIcons
    {
        public OzValmeNia Account;
        public Page_AccountDetails(OzValmeNia account)
            : base(OzContentStoreMode.ClientSide)
        {
            Account = account;

            CSS.Box.Height = "100%";
            CSSUpdate();

            foreach (Type pageType in OzFeatureValmeNia.Instance.AccountDetailsGuiPagesTypes)
            {
                addDetailsPage(pageType);
            }
        }

        private void addDetailsPage(Type gpcType)
        {
            OzEntityDescription desc = OzEntityDescription.Get(gpcType);
            string niceName = desc.NiceTypeName;
            string description = desc.Description;
            string icon = desc.Icon.Name;

            try
            {
                // Each page type is created through its parameterless constructor. A failure while
                // creating or adding the page is logged at Information level, and the remaining
                // types are still processed.
                OzGPC gpc = Activator.CreateInstance(gpcType) as OzGPC;
                AddNode(CreatePanelNode(niceName, description, icon, gpc));
            }
            catch (Exception l_exception)
            {
                string errorMessage = "Error while creating account page. " + l_exception.Message;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Information, errorMessage);
            }
        }
    }

    public class Page_AccountDetailsSnapin : OzGPC_Container
    {
        OzValmeNia _currentAccount = null;
        OzGPC _gpc = null;
        public Page_AccountDetailsSnapin()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
        }

        protected virtual OzGPC CreateGPC(OzValmeNia account)
        {
            return new OzGPC_Label("This is an account details page for " + account);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            OzValmeNia l_newAccount = OzValmeNiaManager.Instance.FindAccount(r.Session);

            if (l_newAccount == null)
            {
                return;
            }

            // Reference comparison. The content is rebuilt only when a different account object
            // comes back, so repeated requests for the same account keep the existing control.
            if (l_newAccount == _currentAccount)
            {
                return;
            }

            _currentAccount = l_newAccount;

            if (_gpc != null)
            {
                // The old control is disposed before the overridable CreateGPC builds its
                // replacement. Index then renders the container with the new content.
                _gpc.Dispose();
                _gpc = null;
            }

            _gpc = CreateGPC(_currentAccount);
            Content = _gpc;

            Index(r);
        }
    }
}
