/*
 * Log page showing the scheduler log source in a full-width viewer; that source exists only after
 * StartApp has run.
 */
using Ozeki;
using Ozeki.GPC;
using Ozeki.Common;

namespace Ozeki
{
    public class Page_Scheduler_Log : OzGPC_List
    {
        public Page_Scheduler_Log()
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();
            OzGPC_Logviewer l = new OzGPC_Logviewer(OzAppScheduler.Instance.SchedulerLogSource);
            this.Add(l, "auto", "100%");
        }
    }
}
