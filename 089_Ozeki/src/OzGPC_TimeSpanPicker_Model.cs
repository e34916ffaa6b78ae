/*
 * Models for a time span picker and a timeline navigator, plus the event arguments that carry a
 * numeric index with an Ajax update. The picker model renders its Content list and indexes that
 * list as its child. The navigator model holds size, range, step and colour settings, and its tick
 * table is the child it indexes.
 */
using System;
using System.Text;

namespace Ozeki
{
    public class OzGPC_TimeSpanPicker_Model : OzGPC_Input_Model
    {
        // children
        public OzGPC_List Content { get; set; } = null;

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return base.IndexChildren(Content, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder b = new StringBuilder();

            // The picker writes no element of its own; its output is the Content markup alone,
            // built with the same request.
            OzGPC_Model.Append(b, Content, req);

            return b.ToString();
        }
    }

    public class OzGPC_TimelineNavigator_Model : OzGPC_Model
    {
        public string Height { get; set; }
        public int ProgressHeight { get; set; }
        public int Width { get; set; }
        public string ProgressColor { get; set; }
        public string Step { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public string Value { get; set; }
        public string TicksWidth { get; set; }
        public string BorderWidth { get; set; }
        public string EventType { get; set; }
        public OzGPC_Table TickTable { get; set; } = null;

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // TickTable is the one child walked here, so the settings above are never visited.
            return base.IndexChildren(TickTable, function);
        }
    }

    public class TimelineNavigatorEventArgs : OzAjaxUpdateArgs
    {
        public double Index { get; private set; }

        public TimelineNavigatorEventArgs(OzHttpRequestParams request, double index) : base(request)
        {
            Index = index;
        }
    }
}
