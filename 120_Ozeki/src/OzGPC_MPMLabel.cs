/*
 * Displays a message rate for a connection in three variants, reading outgoing, incoming or
 * combined figures from C.Msg. The base class formats whatever loadData returns and redraws only
 * on change. Subclasses supply loadData and refreshData; the base versions return 0 and do
 * nothing. IndexB and the Ajax update pass both run refreshMPMLabel before the base list does its
 * own work.
 */
namespace Ozeki
{
    public class OzGPC_MPMLabel_Combined : OzGPC_MPMLabel
    {
        public OzGPC_MPMLabel_Combined(OzC c) : base(c) { }

        protected override double loadData()
        {
            // A missing C or C.Msg yields 0, which is shown as 0.00 MPM.
            if (C == null || C.Msg == null)
                return 0;
            return C.Msg.MPM_Out() + C.Msg.MPM_In();
        }

        protected override void refreshData()
        {
            C.Msg.MPM_Out_Refresh();
            C.Msg.MPM_In_Refresh();
        }
    }

    public class OzGPC_MPMLabel_In : OzGPC_MPMLabel
    {
        public OzGPC_MPMLabel_In(OzC c) : base(c) { }

        protected override double loadData()
        {
            return C.Msg.MPM_In();
        }

        protected override void refreshData()
        {
            C.Msg.MPM_In_Refresh();
        }
    }

    public class OzGPC_MPMLabel_Out : OzGPC_MPMLabel
    {
        public OzGPC_MPMLabel_Out(OzC c) : base(c) { }

        protected override double loadData()
        {
            return C.Msg.MPM_Out();
        }

        protected override void refreshData()
        {
            C.Msg.MPM_Out_Refresh();
        }
    }

    public class OzGPC_MPMLabel : OzGPC_List
    {
        protected OzC C;
        OzGPC_Label valueLabel;
        OzGPC_Label mpmLabel;

        public OzGPC_MPMLabel(OzC c)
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

        protected virtual double loadData()
        {
            return 0;
        }

        protected virtual void refreshData()
        {
        }

        private void refreshMPMLabel(OzHttpRequestParams request)
        {
            var valueSingle = loadData(); 
            string unit = "MPM";
            // Rates above 60 per minute are shown per second, so 150 becomes 2.50 MPS while 60
            // stays 60.00 MPM.
            if (valueSingle > 60)
            {
                valueSingle = valueSingle / 60.0;
                unit = "MPS";
            }

            string value = valueSingle.ToString("0.00") + " " + unit;
            // When the text would not change and is not the zero reading, refreshData lets the
            // subclass update its source. The value is then rebuilt from the same valueSingle, so
            // the check below still returns without redrawing.
            if (valueLabel.Text == value && valueLabel.Text != "0.00 MPM")
            {
                refreshData();
                value = valueSingle.ToString("0.00") + " " + unit;
            }
            if (valueLabel.Text == value)
                return;
           
            valueLabel.Text = value;
            valueLabel.Refresh();
        }
        public override void IndexB(OzHttpRequestParams request)
        {
            refreshMPMLabel(request);

            base.IndexB(request);
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            refreshMPMLabel(request);
            base.IndexAjax_UpdateIfNeeded(request);
        }
    }
}
