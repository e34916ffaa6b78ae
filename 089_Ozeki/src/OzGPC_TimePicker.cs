/*
 * Date-time picker fixed to Time mode, which picks hours and minutes only.
 */
using System;

namespace Ozeki
{
    [OzA_NiceTypeName("Time")]
    [OzA_SelectableInput(typeof(DateTime))]
    public class OzGPC_TimePicker : OzGPC_DateTimePicker
    {
        public OzGPC_TimePicker() : base(DateTimeType.Time)
        {
        }

    }
}
