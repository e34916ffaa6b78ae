using System;

namespace Ozeki
{
    /// <summary>
    /// A gui control, which allows to pick a date.
    /// </summary>
    [OzA_NiceTypeName("Date")]
    [OzA_SelectableInput(typeof(DateTime))]
    public class OzGPC_DatePicker : OzGPC_DateTimePicker
    {
        /// <summary>
        /// Uses the base picker with date-only format, giving the default range 1901-01-01 to
        /// 9999-12-31.
        /// </summary>
        public OzGPC_DatePicker() : base(DateTimeType.Date)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OzGPC_DatePicker"/> class with a specified minimum and maximum date.
        /// </summary>
        /// <param name="min">The minimum (earliest) date. Dates before this will not be acceptable.</param>
        /// <param name="max">The maximum (latest) date. Dates after the specified value will not be acceptable.</param>
        /// <seealso cref="Value"/>
        public OzGPC_DatePicker(DateTime min, DateTime max) : base(min, max, DateTimeType.Date)
        {
            
        }

    }
}
