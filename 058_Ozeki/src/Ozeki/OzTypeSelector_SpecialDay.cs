/*
 * Type picker for creating calendar days, offering the types registered for OzCalendarDay, such as
 * OzCalendarDayEditable.
 */
using Ozeki.GPC;
using Ozeki.Common;
using Ozeki.Base;
using Ozeki.Extension.Business;

namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select the type you wish to create.")]
    public class OzTypeSelector_SpecialDay : OzTypeSelector_Reg<OzCalendarDay>
    {
        public OzTypeSelector_SpecialDay() { }
    }
}
