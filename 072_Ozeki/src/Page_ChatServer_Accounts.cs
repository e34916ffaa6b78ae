/*
 * Accounts page that fills the full width with the chat account manager's admin list; the
 * attributes give its display name, description and icon, and two constants name its large and
 * toolbar icon files.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Accounts")]
    [OzA_Description("Manage chat accounts")]
    [OzA_Icon("OzGPC_SmartDevices_TypeIcon.svg")]
    // ReSharper disable once InconsistentNaming
    public class Page_ChatServer_Accounts : OzGPC_List
    {

        public const string TypeIcon_Big = "OzGPC_SmartDevices_TypeIcon.svg";
        public const string TypeIcon_Mini = "SmartDevices_toolbar.svg";

        public Page_ChatServer_Accounts()
        {
            ItemDistance = "20px";
            CSS.Box.Width = "100%";
            CSSUpdate();

            // Add list
            var list = OzChatAccountManager.Instance.Admin();
            Add( list,"100%", "auto" );
        }
    }
}
