/*
 * A tab control with four item managers, for welcome messages, emojis, black words and ignored
 * users, each bound to its manager singleton. Every manager gets the same setup: vertical layout
 * and no grid search box. The whole control is styled as a responsive block that grows with its
 * parent.
 */
namespace Ozeki
{
    public class Tabs_MessageSettings : OzGPC_List
    {
        public Tabs_MessageSettings()
        {
            Class = "table-responsive";
            CSS.Box.PaddingTop = "14px";
            // Flex "1 1 auto" lets the tab area grow and shrink with the space its parent leaves
            // it.
            CSS.Box.Flex = "1 1 auto";
            CSSUpdate();

            // The tab control fills the whole of this list, so the tabs take all the space the
            // flex setting gives.
            var container = new OzGPC_TabControl();
            container.CSS.Box.Width = "100%";
            container.CSS.Box.Height = "100%";
            container.CSSUpdate();

            var welcome = new OzGPC_ItemManager<OzWelcomeMessage>(OzWelcomeMessageManager.Instance);
            welcome.GWF.ChangeOrientation(OzListItemType.Vertical);
            welcome.GWF.Grid.Display.SearchInputEnabled = false;
            container.AddTab(new OzGPC_TabItem("Welcome messages", welcome));

            var emojis = new OzGPC_ItemManager<OzEmoji>(OzEmojiManager.Instance);
            emojis.GWF.ChangeOrientation(OzListItemType.Vertical);
            emojis.GWF.Grid.Display.SearchInputEnabled = false;
            container.AddTab(new OzGPC_TabItem("Emojis", emojis));

            var blackwords = new OzGPC_ItemManager<OzBlackWord>(OzForbiddenWordsManager.Instance);
            blackwords.GWF.ChangeOrientation(OzListItemType.Vertical);
            blackwords.GWF.Grid.Display.SearchInputEnabled = false;
            container.AddTab(new OzGPC_TabItem("Black words", blackwords ));

            var ignored = new OzGPC_ItemManager<OzIgnoredUser>(OzIgnoreListManager.Instance);
            ignored.GWF.ChangeOrientation(OzListItemType.Vertical);
            ignored.GWF.Grid.Display.SearchInputEnabled = false;
            container.AddTab(new OzGPC_TabItem("Ignored phones", ignored));

            Add(container);
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }
}
