/*
 * Home page that shows the users page once any OzSrvChat service exists, and the domains page
 * until then. The choice is made in the constructor and again on every IndexB, so creating the
 * first chat service switches the page on the next request.
 */
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class Page_ChatServer_Home : OzGPC_Container
    {
        enum OzCurrentContent { Undefined, Domains, Users }
        private OzCurrentContent CurrentContent;

        public Page_ChatServer_Home() : base()
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            setContent();
        }


        private void setContent()
        {
            bool hasUsers = OzSrvManager.Instance.Select().Where(x => x is OzSrvChat).Query().Count > 0;
            if (hasUsers)
            {
                // The users page is kept while it is already shown instead of being rebuilt. The
                // domains branch has no such check, so that page is recreated on every request.
                if (CurrentContent == OzCurrentContent.Users)
                    return;

                CurrentContent = OzCurrentContent.Users;
                    
                loadUserContent();
            }
            else
            {
                CurrentContent = OzCurrentContent.Domains;
                loadDomainContent();
            }
        }

        private void loadUserContent()
        {
            Content = new Page_ChatServer_Users();
            Content.CSS.Box.Height = "100%";
            Content.CSSUpdate();
            Content.Refresh();
        }
        
        private void loadDomainContent()
        {
            Content = new Page_ChatServer_Domains();
            Content.CSS.Box.Height = "100%";
            Content.CSSUpdate();
            Content.Refresh();
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            setContent();
            base.IndexB(r);
        }
    }
}
