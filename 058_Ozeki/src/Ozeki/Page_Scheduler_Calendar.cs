/*
 * Binds the shared calendar page and a day type combo box to the scheduler's own day and day type
 * stores; the combo box labels its field Day and uses "- Not defined -" as its empty choice.
 */
using Ozeki.GPC;
using Ozeki.Common;
using Ozeki.Base;
using Ozeki.Extension.Business;
using Ozeki.Ext.Business;

namespace Ozeki
{
    public class Page_Scheduler_Calendar : Page_Calendar
    {
        public Page_Scheduler_Calendar() : base(OzCalendarDayTypeManager_TaskScheduler.Instance, OzCalendarDayManager_TaskScheduler.Instance) { }
    }


    public class OzGPC_ComboBoxDay : OzGPC_ComboBox4ItemManager<Ozeki.OzCalendarDayType>
    {
        public OzGPC_ComboBoxDay()
            : base(OzCalendarDayTypeManager_TaskScheduler.Instance, "Day", "- Not defined -", null)
        { }
    }
}
