/*
 * Days page bound to the scheduler's day type store and calendar day store.
 */
using Ozeki.GPC;
using Ozeki.Ext.Business;

namespace Ozeki
{
    public class Page_Scheduler_Days : Page_CalendarDays
    {
        public Page_Scheduler_Days() : base(OzCalendarDayTypeManager_TaskScheduler.Instance, OzCalendarDayManager_TaskScheduler.Instance) { }
    }
}
