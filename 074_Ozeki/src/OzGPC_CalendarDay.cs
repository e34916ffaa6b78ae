/*
 * Shows one calendar day as a clickable label with its day number, and passes each click on to
 * OnSelected subscribers with this day component as the sender.
 */
using System;

namespace Ozeki
{
    public class OzGPC_CalendarDay : OzGPC_Container
    {
        const string _labelClass = "PerpetualCalendarLabel";

        public DateTime DayDate;

        public OzGPC_CalendarDay(DateTime date)
        {
            DayDate = date;
            // createGPC is virtual and is called from the constructor, so an override runs before
            // the subclass constructor body has set its own fields.
            OzGPC gpc = createGPC();
            this.Content = gpc;
            AddClass(_labelClass);
        }

        protected virtual OzGPC createGPC()
        {
            OzGPC_Label label = new OzGPC_Label(DayDate.Day.ToString());
            label.JS.Script.InitScript();
            label.JS.OnClick += Day_OnClick;
            return label;
        }

        protected virtual void Day_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            CallOnSelected(e);
        }

        public event EventHandler<OzAjaxUpdateArgs> OnSelected;
        protected void CallOnSelected(OzAjaxUpdateArgs args)
        {
            OnSelected.Raise(this, args);
        }
    }
}
