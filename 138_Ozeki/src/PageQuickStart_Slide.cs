/*
 * A quick start slide that shows the welcome display above a moderation grid limited to five rows
 * with its paging controls hidden. The grid is regenerated whenever the SMS wall is cleared. The
 * page subscribes to that singleton event in its constructor and removes the subscription in
 * Dispose before disposing the grid, so the event no longer reaches a disposed page.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class PageQuickStart_Slide : OzGPC_List
    {
        OzGPC_Grid<OzWallSmsMessage> moderation;
        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("QuickPageSlide.css"));
            return list;
        }

        public PageQuickStart_Slide()
        {
            Class = "Slide";
            Add<OzGPC_WelcomeDisplay>(new OzGPC_WelcomeDisplay(true));
            Add(createModeration());
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
            OzAppSMSWall.Instance.OnClearSMSWall += Instance_OnClearSMSWall;
        }

        private OzGPC createModeration()
        {
            moderation = OzWallSmsMessageManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzWallSmsMessage>;
            moderation.Display.ItemsPerPage = 5;
            // With paging hidden, only the first page of five messages is reachable on this slide.
            moderation.Model.Paging.CSS.Box.Visibility = BoxVisibility.Hidden;
            moderation.Model.Paging.CSSUpdate();
            return moderation;
        }

        private void Instance_OnClearSMSWall(object sender, EventArgs e)
        {
            moderation.GenerateTable(true);
        }

        public override void Dispose()
        {
            OzAppSMSWall.Instance.OnClearSMSWall -= Instance_OnClearSMSWall;
            if (moderation != null)
            {
                moderation.Dispose();
                moderation = null;
            }
            base.Dispose();
        }
    }
}
