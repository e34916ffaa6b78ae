using System.Collections.Generic;
using Ozeki.GUI.Elements;

namespace Ozeki
{
    /// <summary>
    /// Desktop Clock
    /// </summary>
    public class OzGPC_Clock : OzGPC_Label
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            var res = base.HeadElements();
            res.Add(new OzHtmlHead_Script("DesktopClock.js"));
            return res;
        }

        /// <summary>
        /// Gets or sets whether to show seconds in the clock label.
        /// </summary>
        public bool ShowSeconds { get; set; }
        
        /// <summary>
        /// Constructor of OzGPC_Clock
        /// </summary>
        public OzGPC_Clock(bool showSeconds = false)
        {
            ShowSeconds = showSeconds;
            CSS.Text.FontSize = "16px";
            CSS.Text.FontWeight = OzFontWeight.Bold;
            CSSUpdate();
        }

        /// <summary>
        /// Initializes the clock and sets the current time whenever a web page with the
        /// Taskbar is loaded or refreshed.
        /// </summary>        
        public override void IndexB(OzHttpRequestParams r)
        {
            // Passes the server's current time so the clock in the page starts from server time;
            // ShowSeconds is written as "True" or "False".
            r.OnLoads.Add("SetClockTime('" + ID + "', '" + OzDateTime.NowString + "', '" + ShowSeconds + "');");
            base.IndexB(r);
        }
    }
}
