/*
 * Entry 70px tall whose row holds a control passed in by the caller. Before the control is added,
 * it is sized to 60px high and 180px wide, with minimums of 60px and 98px.
 */
namespace Ozeki
{
    public class OzGPC_PerformanceEntry_Counter : OzGPC_PerformanceEntry
    {
        public OzGPC_PerformanceEntry_Counter(OzGPC Icon) : base()
        {
            CSS.Box.Height = "70px";
            CSSUpdate();
            JS.Script.InitScript(OzScriptType.OnClick, null);

            // These changes alter the caller's control itself, so it keeps these sizes.
            Icon.CSS.Box.Height = "60px";
            Icon.CSS.Box.Width = "180px";
            Icon.CSS.Box.MinHeight = "60px";
            Icon.CSS.Box.MinWidth = "98px";
            Icon.CSSUpdate();

            HorizontalList = new OzGPC_List();
            HorizontalList.Orientation = OzListItemType.Horizontal;
            HorizontalList.Add(Icon);

            Add(HorizontalList);

            return;
        }
    }
}
