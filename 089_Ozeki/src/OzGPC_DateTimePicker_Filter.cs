using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Date-time picker variant that adds the DateTimePickerFilter stylesheet and CSS class on top
    /// of the standard picker's head elements.
    /// </summary>
    public class OzGPC_DateTimePicker_Filter : OzGPC_DateTimePicker
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> head = base.HeadElements();
            head.Add(new OzHtmlHead_CSS("DateTimePickerFilter.css"));
            return head;
        }
        public OzGPC_DateTimePicker_Filter(DateTimeType type = DateTimeType.DateTime) : base(type)
        {
            AddClass("DateTimePickerFilter");
        }
    }
}
