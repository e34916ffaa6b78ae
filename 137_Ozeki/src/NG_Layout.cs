/*
 * Base page layout: a vertical, responsive list with no item spacing whose first child is always a
 * hidden Ajax timer element.
 */
namespace Ozeki
{
    public class NG_Layout: OzGPC_List
    {

        public NG_Layout()
            : base()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";

            IsResponsive = true;
            OzAjaxTimerJS ajaxTimerJS = new OzAjaxTimerJS();

            // The timer is hidden so it adds nothing visible to the page.
            ajaxTimerJS.CSS.Box.Display = BoxDisplay.None;
            ajaxTimerJS.CSSUpdate();

            Add(ajaxTimerJS);
        }
    }
}
