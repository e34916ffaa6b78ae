/*
 * Services admin page whose only content is the server manager's admin list, which is added when
 * the page is constructed.
 */
namespace Ozeki
{
    /// <summary>
    /// Shows the list of servers.
    /// </summary>
    [OzA_NiceTypeName("Services")]
    [OzA_Icon("PC_Icon.svg")]
    [OzA_Description("Add server functionality to your system, to provide services for your clients.")]
    public class Page_Servers : OzGPC_List
    {
        public Page_Servers()
        {
            var admin = OzSrvManager.Instance.Admin() as OzGPC_GWF<OzSrv>;
            Add(admin);
        }
    }
}
