/*
 * Builds a two-tab view: Jobs shows the scheduled job manager's admin grid with form, and Events
 * shows a log viewer over that manager's log source. Both tabs are set to full height.
 */
namespace Ozeki
{
    public class Page_ScheduledJobs : OzGPC_TabControl
    {
        public Page_ScheduledJobs()
        {
            OzGPC jobTab = AddTab("Jobs", jobView());
            OzGPC_TabItem eventTab = AddTab("Events", eventView());

            jobTab.CSS.Box.Height = "100%";
            jobTab.CSSUpdate();
            eventTab.CSS.Box.Height = "100%";
            eventTab.CSSUpdate();
        }

        private OzGPC jobView()
        {
            return OzScheduledJobManager.Instance.Admin(OzAdminType.GridWithForm);
        }

        private OzGPC eventView()
        {
            return new OzGPC_Logviewer(OzScheduledJobManager.Instance.M.LogSource);
        }
    }
}
