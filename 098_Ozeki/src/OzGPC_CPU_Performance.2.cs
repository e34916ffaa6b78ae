/*
 * Full CPU view with two tabs. The first, labelled with the brand, shows the application's own CPU
 * use; the second, labelled "System", shows total CPU use. Update passes its arguments to both
 * panels.
 */
using Ozeki.Admin;
using Ozeki.Admin.Status;
using Ozeki.BasicControls;
using Ozeki.Gui;
using Ozeki.Libs.Ajax;
using Ozeki.Libs.Plot;


namespace Ozeki
{
    public class OzGPC_CPU_Performance : OzGPC_Performance
    {
        private OzGPC_CPU_Total_Performance totalPerformance;
        private OzGPC_CPU_App_Performance appPerformance;

        public OzGPC_CPU_Performance()
        {
            // Both panels are built up front and kept in fields, so Update and Dispose can reach
            // them whichever tab is showing.
            totalPerformance = new OzGPC_CPU_Total_Performance();
            appPerformance = new OzGPC_CPU_App_Performance();

            OzGPC_TabControl tabControl = new OzGPC_TabControl();
            tabControl.TabStyle = OzGPC_TabControl.TabControlStyle.Fullpage;
            tabControl.CSS.Box.Width = "100%";
            tabControl.CSSUpdate();

            OzGPC_List ozekiImage = OzGPC_Image.CreateIconWithName("OzekiLogo_top_menu.svg", Labeling.BrandName);
            // The application tab is added first, so it is the first tab in the control.
            tabControl.AddTab(new OzGPC_TabItem(ozekiImage, appPerformance));


            OzGPC_List systemImage = OzGPC_Image.CreateIconWithName("CPU_top_menu.svg", "System");
            tabControl.AddTab(new OzGPC_TabItem(systemImage, totalPerformance));

            this.Add<OzGPC_TabControl>(tabControl);
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();
        }

        /// <summary>
        /// Both panels get the same update and refresh flags, whichever tab is visible.
        /// </summary>
        public override void Update(bool update, bool refresh)
        {
            totalPerformance.Update(update, refresh);
            appPerformance.Update(update, refresh);
        }

        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (base.SYNC)
            {
                if (IsDisposed) return;


                // Each panel is released and its field set to null before the base class is
                // disposed.
                if (totalPerformance != null)
                {
                    totalPerformance.Dispose();
                    totalPerformance = null;
                }
                if (appPerformance != null)
                {
                    appPerformance.Dispose();
                    appPerformance = null;
                }
                base.Dispose();
            }
        }
    }
}
