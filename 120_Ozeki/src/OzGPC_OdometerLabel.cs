/*
 * Shows the connection's counters as accepted/rejected/queued, built from C.Msg.Accepted, Rejected
 * and QueuedCount, for example 120/3/7. IndexB and the Ajax update pass both rebuild the text and
 * refresh the label only when it differs, then hand over to the base list.
 */
namespace Ozeki
{
    public class OzGPC_OdometerLabel : OzGPC_List
    {
        private OzC C;
        OzGPC_Label valueLabel;

        public OzGPC_OdometerLabel(OzC c)
        {
            C = c;
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "3px";

            CSS.Box.Margin = "0px";
            CSS.Box.Display = BoxDisplay.Inline_Block;
            CSSUpdate();

            valueLabel = new OzGPC_Label(0);
            valueLabel.AddClass("BlueConnectionStatusPreviewValueLabel");
            Add(valueLabel);
        }

        private void refreshLabel(OzHttpRequestParams request)
        {
            string value = C.Msg.Accepted.ToString() + "/" + C.Msg.Rejected.ToString() + "/" + C.Msg.QueuedCount.ToString();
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
