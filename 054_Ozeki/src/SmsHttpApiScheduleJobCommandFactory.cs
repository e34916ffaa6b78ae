/*
 * Factory that pairs the schedule-job command type with the shared SMS execution instance.
 */
using Ozeki.Common;
using Ozeki.Gui;

namespace Ozeki {
    class SmsHttpApiScheduleJobCommandFactory : OzApi_CommandFactory {
        public SmsHttpApiScheduleJobCommandFactory()
            :base(typeof(OzApi_Command_ScheduleJob), OzApi_ExecuteSms.Instance) {
		}
    }
}
