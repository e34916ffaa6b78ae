/*
 * Chat server page that shows the server manager's grid-with-form admin view for OzSrvChat
 * entities. createDomainList casts the admin view to OzGPC_GWF<OzSrv>. If Admin returns any other
 * type, the cast yields null and null is what gets added.
 */
using System.Linq.Expressions;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat server")]
    [OzA_Description("Setup your chat domain(s)")]
    [OzA_Icon("PC_top_menu.svg")]
    public class Page_ChatDomains : OzGPC_List
    {
        public Page_ChatDomains()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
            // IsResponsive is set after CSSUpdate, so it does not depend on that update.
            IsResponsive = true;

            Add(createDomainList());
        }

        private OzGPC createDomainList()
        {
            OzEntityDescription domainDescription = OzEntityDescription.Create(typeof(OzSrvChat));            
            var rf = OzSrvManager.Instance.Admin(domainDescription, OzAdminType.GridWithForm); 
            return rf as OzGPC_GWF<OzSrv>;
        }
    }
}
