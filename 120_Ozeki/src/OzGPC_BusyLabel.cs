/*
 * Shows one inline label reading Busy or Not busy, depending on C.Busy.BusyFlag_In_EngineToC. The
 * full render (IndexB) and the Ajax update pass both rebuild the text first and then defer to the
 * base list. The label is refreshed only when its text changed, so a steady state sends nothing
 * new to the page.
 */
namespace Ozeki
{
    public class OzGPC_BusyLabel : OzGPC_List
    {
        private OzC C;
        OzGPC_Label valueLabel;
        OzGPC_Label mpmLabel;

        public OzGPC_BusyLabel(OzC c)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "3px";

            CSS.Box.Margin = "0px";
            CSS.Box.Display = BoxDisplay.Inline_Block;
            CSSUpdate();

            C = c;

            valueLabel = new OzGPC_Label(0);
            valueLabel.AddClass("BlueConnectionStatusPreviewValueLabel");
            Add(valueLabel);
        }

        private void refreshLabel(OzHttpRequestParams request)
        {
            string value = "Not busy";
            if (C.Busy.BusyFlag_In_EngineToC)
                value = "Busy";
            if (valueLabel.Text == value)
                return;
            valueLabel.Text = value;
            valueLabel.Refresh();
        }
        public override void IndexB(OzHttpRequestParams request)
        {
            refreshLabel(request);
            base.IndexB(request);
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            refreshLabel(request);
            base.IndexAjax_UpdateIfNeeded(request);
        }
    }
}
