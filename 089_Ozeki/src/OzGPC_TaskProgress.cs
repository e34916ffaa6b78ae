/*
 * A labeled progress bar: an outer container holds an inner bar whose CSS width is the value as a
 * percentage, with a rounded percentage label inside. SetValue updates both on the client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ozeki
{
    /// <summary>
    /// Task progress Gpc class
    /// </summary>
    public class OzGPC_TaskProgress : OzGPC_Container
    {
        /// <summary>
        /// Shared format with a dot separator, so CSS widths read like "42.5%" even where the
        /// current culture uses a comma.
        /// </summary>
        private static NumberFormatInfo nfi;

        private OzGPC_Container con;

        private OzGPC_Label label;

        static OzGPC_TaskProgress()
        {
            nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headers = base.HeadElements();

            headers.Add(new OzHtmlHead_CSS("CallProgress.css"));

            return headers;
        }

        /// <summary>
        /// Taskprogress class constructor
        /// </summary>
        /// <param name="value">Progress bar value</param>
        public OzGPC_TaskProgress(double value)
        {

            this.Class = "CallProgress";

            this.con = new OzGPC_Container();
            this.con.Class = "ProgressBar";
            this.con.CSS.Box.Width = value.ToString(nfi) + "%";

            this.con.CSSUpdate();

            // The label rounds to two places using the current culture, e.g. 33.3333 shows as
            // "33.33%", while the width keeps every digit.
            this.label = new OzGPC_Label(Math.Round(value, 2).ToString() + "%");
            this.label.Class = "ProgressBarLabel";

            con.Content = label;

            this.Content = con;
        }

        /// <summary>
        /// Sets the progress bar and label width for OzGPC_TaskProgress
        /// </summary>
        /// <param name="value">Progress bar value</param>
        public void SetValue(double value)
        {
            if (this.label != null)
            {
                string text = Math.Round(value, 2).ToString() + "%";

                // Returns before touching the width when the rounded text is unchanged: going from
                // 50 to 50.001 keeps the label at "50%" and leaves the bar width as it was.
                if (this.label.Text == text)
                {
                    return;
                }

                this.label.Text = text;

                this.label.Refresh();
            }

            if (this.con != null)
            {
                this.con.CSS.Box.Width = value.ToString(nfi) + "%";

                this.con.RefreshStyle();
            }
        }

    }
}
