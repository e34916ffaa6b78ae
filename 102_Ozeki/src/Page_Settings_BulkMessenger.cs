/*
 * Builds the system settings page as a horizontal pair: the left navigation given 'System
 * settings', and a full-width list with a title, an instruction label and the admin view from the
 * bulk messenger config manager.
 */
using Ozeki.Base;
using Ozeki.Common;
using Ozeki.GUI;

namespace Ozeki
{
    public class Page_Settings_BulkMessenger : OzGPC_List
    {
        public Page_Settings_BulkMessenger()
        {
            this.Orientation = OzListItemType.Horizontal;
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            this.Add(new Page_BulkMessenger_LeftNavigation("System settings"));        
            this.Add(CreateSettings());
        }           

        private OzGPC CreateSettings()
        {

            OzGPC_List list = new OzGPC_List();
            list.ItemDistance = "5px";
            list.CSS.Box.Width = "100%";
            list.CSSUpdate();

            OzGPC title = list.Add_Title("Settings","auto","auto");
            title.CSS.Box.Width = "100%";
            title.CSSUpdate();

            list.Add_Label("In this page you may configure your app. Select the settings you wish to modify, by clicking on the line in the table below.", "auto", "auto");


            // The settings table comes from the config manager's Admin method; this page only adds
            // the heading and instructions above it.
            list.Add(OzBulkMessengerConfigManager.Instance.Admin());

            return list;
        }
    }
}
