/*
 * Base for the chart controls: it adds the chart script and stylesheet to the page head, sizes its
 * box, and turns chart data into a single-quoted object literal for a script call. Flag records
 * the first render, and subclasses push updates from Refresh only once it is set.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Chart_Model), "Chart")]
    public class OzGPC_Chart : OzGPC
    {
        protected bool Flag;

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> list = base.HeadElements();

            list.Add(new OzHtmlHead_Script("Chart.js"));
            list.Add(new OzHtmlHead_CSS("Chart.css"));

            return list;
        }

        public OzGPC_Chart()
        {
            this.CSS.Box.Width = "640px";
            this.CSS.Box.Height = "450px";
            this.CSSUpdate();
        }

        /// <summary>
        /// Returns an empty string when there are no data sets, and null when CSS is missing or
        /// serializing yields nothing. Otherwise it first copies the box size into the data, so the
        /// serialized object carries the control's current size.
        /// </summary>
        protected string GenerateObjString(OzChartData data)
        {
            if (data.Count() == 0)
            {
                return string.Empty;
            }

            if (this.CSS == null)
            {
                return null;
            }

            data.Width = this.CSS.Box.Width;
            data.Height = this.CSS.Box.Height;

            string temp = data.Serialize();

            if (string.IsNullOrEmpty(temp))
            {
                return null;
            }

            // Single quotes are escaped before double quotes become single quotes, e.g.
            // {"L":"it's"} becomes {'L':'it\'s'}; the reverse order would escape every converted
            // quote.
            return temp.Replace("'", "\\'").Replace("\"", "'");
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            if (!this.Flag)
            {
                this.Flag = true;
            }

            base.IndexB(r);
        }

        /// <summary>
        /// Clearing runs before the base call, so the command just passed is not itself removed.
        /// </summary>
        public override void ExecuteInAllBrowsers(string execute)
        {
            this.ClearExecutesFromAllBrowsers();
            base.ExecuteInAllBrowsers(execute);
        }
    }

    public enum OzColorType : byte
    {
        [OzA_NiceTypeName("single")]
        Single = 0,

        [OzA_NiceTypeName("gradient")]
        Gradient,
    }

    public class OzGPC_Chart_Model : OzGPC_Model
    {
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<div id=\"").Append(this.ID).Append("\"");

            Append(sb, this.Class);
            Append(sb, this.CSS);
            Append(sb, this.JS);

            sb.Append(">");
            sb.Append("<canvas id=\"").Append(this.ID).Append("_canvas\" style=\"width:100%; height:100%;\"></canvas></div>");

            return sb.ToString();
        }
    }
}
