/*
 * Application menu for Robot Developer that adds the app menu tree and, for each request, fills
 * the File submenu with dialog buttons bound to the current home page. The home page is found
 * through OzAppRobotDeveloper.Instance.HomeGSN, so CreatePages must already have run.
 */
using System.Linq;

namespace Ozeki
{
    class OzGPC_AppMenuRobotController : OzGPC_AppMenu
    {
        public const string NewDialog = "New";
        public const string OpenDialog = "Open";
        public const string SaveDialog = "Save";
        public const string SaveAsDialog = "Save as";

        public OzGPC_AppMenuRobotController(OzGSN appMenu) : base(appMenu)
        {
        }

        protected override void CreateMenu(OzHttpRequestParams request)
        {
            if (AppMenu == null) return;

            // Children are added under the "Home/" path prefix.
            foreach (var child in AppMenu.Children) Add(child, request, "Home/");

            // file menu
            var session = OzAppRobotDeveloper.Instance.HomeGSN.GetHome() as OzGPC_SessionContainer;
            if (session == null) return;
            var home = session.GetGPC(request) as Page_Home_RobotController;
            // Without a home page for this request, neither the File dialog buttons nor the exit
            // button are added.
            if (home == null) return;

            var homeId = home.ID;

            // dialog for file operations
            OzGPC_SubMenuItem fileMenu = Model.ItemsCopy.FirstOrDefault(x => (x as OzGPC_SubMenuItem)?.MenuName == "File") as OzGPC_SubMenuItem;
            if (fileMenu != null)
            {
                AppendDialogButtonToFileMenu(fileMenu, NewDialog, homeId);
                AppendDialogButtonToFileMenu(fileMenu, OpenDialog, homeId);
                AppendDialogButtonToFileMenu(fileMenu, SaveDialog, homeId);
                AppendDialogButtonToFileMenu(fileMenu, SaveAsDialog, homeId);
            }

            AppendExitButtonToFileMenu();
        }

        private void AppendDialogButtonToFileMenu(OzGPC_SubMenuItem file, string dialogType, string sessionHomeID)
        {
            // Open gets the log icon, and every other dialog gets the floppy icon.
            string image = dialogType == OpenDialog ? "Log_top_menu.svg" : "Floppy_top_menu.svg";
            OzGPC_AppMenuItemRobotController clientActionScriptOpen = new OzGPC_AppMenuItemRobotController(dialogType, image);
            // Example: home ID "h1" with Open gives clientAction('h1', 'dialog=Open');, which
            // sends dialog=Open to that page's client action.
            clientActionScriptOpen.OnClickJS = "clientAction('" + sessionHomeID + "', 'dialog=" + dialogType + "');";
            file.Model.AddItem(clientActionScriptOpen);
        }
    }
}
