/*
 * File exchange page with a full-page tab control. Tabs for server configuration, uploaded files,
 * the event log and help are added in that order. Each tab is built in its own try block that
 * discards exceptions, so a tab that fails to build is left out and the rest still appear.
 */
namespace Ozeki
{
    public class Page_FileExchange : OzGPC_List_FullWidth
    {
        public Page_FileExchange()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
            CreateTabs();
        }

        private void CreateTabs()
        {
            OzGPC_TabControl tabControl = new OzGPC_TabControl(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Fullpage);
            tabControl.ID = "IMClient_TabControl";
            // Flex 1 lets the tab control take the space that remains in the full-width list.
            tabControl.CSS.Box.Flex = "1";
            tabControl.CSSUpdate();

            try
            {
                OzGPC_List tab_1_title = OzGPC_Image.CreateIconWithName("User_top_menu.svg", "File exchange server");
                tabControl.AddTab(tab_1_title, new OzGPC_UploadServer());
            }
            catch { }

            try
            {
                OzGPC_List tab_3_title = OzGPC_Image.CreateIconWithName("PC_top_menu.svg", "Uploaded files");
                tabControl.AddTab(tab_3_title, new OzGPC_UploadedFiles());
            }
            catch { }

            try
            {
                OzGPC_List tab_4_title = OzGPC_Image.CreateIconWithName("sysevents_top_menu.svg", "Events");
                // The events tab views the log source taken from the file exchange server feature.
                tabControl.AddTab(tab_4_title, new OzGPC_Logviewer(OzFeatureP2PFileExchangeServer.Instance.M.LogSource));
            }
            catch { }

            try
            {
                OzGPC_List tab_5_title = OzGPC_Image.CreateIconWithName("onlineDocumentation_top_menu.png", "Help");
                tabControl.AddTab(tab_5_title, new OzGPC_Help_FileExchange());
            }
            catch { }
            
            // The tab control is added at full width and height, after every tab has been
            // attempted.
            Add(tabControl, "100%", "100%");
        }        

    }
}
