/*
 * A date-time label that shows "ASAP" at full width with an "As soon as possible" tooltip for a
 * time already in the past; later times keep the base display.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// OzGPC_LabelScheduled is a subclass of OzGPC_DateTimeLabel. A time that has already passed is shown as "ASAP".
    /// </summary>
    public class OzGPC_LabelScheduled : OzGPC_DateTimeLabel
    {
        public OzGPC_LabelScheduled(DateTime dateTime) : base(dateTime)
        {
            if (dateTime < OzDateTime.Now)
            {
                Text = "ASAP";
                OzGPCEx_ToolTip.AddToolTip(this, "As soon as possible");
                CSS.Box.Width = "100%";
                CSSUpdate();
            }
        }
    }
}
