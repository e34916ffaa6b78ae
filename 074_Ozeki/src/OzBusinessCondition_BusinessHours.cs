/*
 * Condition that ignores the context and holds on weekdays during business hours, judged from
 * OzDateTime.Now.
 */
using System;

namespace Ozeki
{
	[OzA_NiceTypeName("Business hours")]
	public class OzBusinessCondition_BusinessHours : OzBusinessCondition
	{
		public override bool ConditionStands(OzContext context)
		{
			DateTime currentDate = OzDateTime.Now;

			if ( isBusinessDay(currentDate) && isBusinessHour(currentDate) )
				{
	        	return true;
		    }
		
			return false;
		}

        private bool isBusinessDay(DateTime currentDate)
        {
		    // DayOfWeek runs from Sunday 0 to Saturday 6, so this passes Monday (1) through Friday
		    // (5).
		    return (currentDate.DayOfWeek > DayOfWeek.Sunday) && (currentDate.DayOfWeek <= DayOfWeek.Friday);
        }
        
        private bool isBusinessHour(DateTime currentDate)
        {
		    // Hours 8 to 16 inclusive pass, so 16:59 counts and 17:00 does not.
		    return (currentDate.Hour >= 8) && (currentDate.Hour <= 16);
        }
    }
}
