/*
 * Defines the SMS Wall pages. Each one is a list with a quick-start panel keyed by that page's
 * name constant, followed by the page content, and each sets the app's log source for the page.
 */
namespace Ozeki
{
    public class Page_SMSWall_Home : OzGPC_List
    {
        /// <summary>
        /// Full-width horizontal layout with the quick-start panel followed by a slide panel.
        /// </summary>
        public Page_SMSWall_Home()
        {
            Orientation =
                OzListItemType.Horizontal;

            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(new Page_QuickStart_SMSWall(OzAppSMSWall.PageName_SMSWallHome), "350px", "auto");
            
            Add(new PageQuickStart_Slide());
            
            LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }


    public class Page_SMSWall_BackgroundSettings : OzGPC_List
    {
        /// <summary>
        /// The only page here that sets both full height and full width.
        /// </summary>
        public Page_SMSWall_BackgroundSettings()
        {
            Orientation =
                OzListItemType.Horizontal;

            CSS.Box.Height = "100%";
            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(new Page_QuickStart_SMSWall(OzAppSMSWall.PageName_BackgroundSettings), "350px", "auto");
            
            Add(new Page_BackgroundSettings());
            LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }

    public class Page_SMSWall_MessageSettings : OzGPC_List
    {
        /// <summary>
        /// Stacked vertically and responsive, and sets no CSS size.
        /// </summary>
        public Page_SMSWall_MessageSettings()
        {
            Orientation =
                OzListItemType.Vertical_Stretched;

            IsResponsive = true;

            Add(new Page_QuickStart_SMSWall(OzAppSMSWall.PageName_MessageSettings), "350px", "auto");
            
            Add(new Page_MessageSettings());
            LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }

    public class Page_SMSWall_EmojiList : OzGPC_List
    {
        /// <summary>
        /// Horizontal, and sets no CSS size. It is reached only through its sitemap entry, not
        /// through a menu.
        /// </summary>
        public Page_SMSWall_EmojiList()
        {
            Orientation =
                OzListItemType.Horizontal;

            Add(new Page_QuickStart_SMSWall(OzAppSMSWall.PageName_EmojiList), "350px", "auto");
            Add(new Page_EmojiList());
            LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }

    public class Page_SMSWall_AddressBook : OzGPC_List
    {
        /// <summary>
        /// Opened by the Send reply SMS menu entry and the Addresses toolbar button, and shows the
        /// address book tabs.
        /// </summary>
        public Page_SMSWall_AddressBook()
        {
            Orientation =
                OzListItemType.Horizontal;

            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(new Page_QuickStart_SMSWall(OzAppSMSWall.PageName_SendSMS), "350px", "auto");

            Add(new Tabs_AddressBook());
            LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }
}
