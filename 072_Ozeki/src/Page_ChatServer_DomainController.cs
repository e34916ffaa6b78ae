/*
 * Full-width list with one grid, titled "Controlled domains". It shows only the
 * OzConnectionManager entries that are OzDomainController instances, with columns taken from
 * OzDomainController's entity description.
 */
using Ozeki.Gui;
using Ozeki.Ext.P2P.Server;
using Ozeki.Ext.P2P.GUI;

using Ozeki.Common;


namespace Ozeki
{
    [OzA_NiceTypeName("Domain controller")]
    [OzA_Description("The domain controller authenticates users, and keeps track of user locations")]
    [OzA_Icon("chat_server_top_menu.png")]
    public class Page_ChatServer_DomainController : OzGPC_List
    {
        public Page_ChatServer_DomainController()
        {
     
            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(createComainControllerGrid(), width:"100%", height:"auto");
        }


        OzGPC createComainControllerGrid()
        {
            var grid=new OzGPC_Grid<OzC>(OzConnectionManager.Instance, OzEntityDescription<OzDomainController>.Get, x => x is OzDomainController);
            grid.Display.SetTitleLabel("Controlled domains");
            return grid;
        }


    }
}
