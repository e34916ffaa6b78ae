/*
 * A connection management page: a Page_Manager over OzC whose display name, icon and description
 * come from its attributes, with no code of its own.
 */
namespace Ozeki
{
    /// <summary>
    /// This class allows the management of connections.
    /// </summary>
    [OzA_NiceTypeName("Connections")]
    [OzA_Icon("OzConnectionManager_icon.svg")]
    [OzA_Description("People, devices, networks.")]
    public class Page_Connections : Page_Manager<OzC>
    {
        public Page_Connections()
        {
        }
    }
}
