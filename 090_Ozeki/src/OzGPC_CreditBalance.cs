/*
 * Shows a heading and the user's credit count in a large label, and keeps it current on full
 * renders and on ajax update passes. Each pass reads the count from OzPowerCredits and compares it
 * with the last shown value. The controls are built lazily on the first pass. After that, only the
 * number label is rewritten and refreshed, and only when the count changes.
 */
namespace Ozeki
{
    public class OzGPC_CreditBalance : OzGPC_List
    {
        /*
         *
         * Create/design the credit balance label control
         * 
         */

        //==================================================================
        // -- new()

        public OzGPC_CreditBalance(OzPowerCredits powerCredits)
        {
            _powerCredits = powerCredits;
            // Seeded here, but the first pass still builds and shows the label because _displayed
            // is false, even when the count is unchanged.
            _previousBalance = _powerCredits.GetCreditCount();
        }

        //==================================================================
        // -- subordinate

        OzPowerCredits _powerCredits;
        int _previousBalance;
        bool _displayed;
        OzGPC_Label _balanceLabel;

        //==================================================================
        // -- public

        public override void IndexB(OzHttpRequestParams r)
        {
            // Runs before the base render so the label exists and holds the current count when
            // children are written.
            updateBalanceIfNeeded();

            base.IndexB(r);
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r)
        {
            updateBalanceIfNeeded();

            base.IndexAjax_UpdateIfNeeded(r);
        }

        void updateBalanceIfNeeded()
        {
            int b = _powerCredits.GetCreditCount();

            // Example: shown 50, read 50, nothing happens. Read 40, the label is set to 40 and
            // refreshed.
            if (b == _previousBalance && _displayed)
                return;

            _previousBalance = b;

            if (!_displayed)
            {
                _displayed = true;
                createLabel();
            }

            _balanceLabel.Text = _previousBalance.ToString();
            _balanceLabel.Refresh();
        }

        /// <summary>
        /// Also applies the panel styling, so the border and background appear only once the first
        /// update pass has run.
        /// </summary>
        void createLabel()
        {
            this.CSS.Box.Padding = PX(10);
            this.CSS.Border.Width = PX(1);
            this.CSS.Border.Style = OzBorderStyle.Solid;
            this.CSS.Border.ColorStr = "#cecece";
            this.CSS.Border.Radius = PX(5);
            this.CSS.Background.ColorStr = "#dedede";
            this.CSSUpdate();

            var balanceLabel = new OzGPC_Label();
            balanceLabel.Text = "Credits";
            balanceLabel.CSS.Text.FontSize = PX(36);
            balanceLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            balanceLabel.CSSUpdate();
            Add(balanceLabel);

            _balanceLabel = new OzGPC_Label();
            _balanceLabel.Text = _previousBalance.ToString();
            _balanceLabel.CSS.Text.FontSize = PX(120);
            _balanceLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            _balanceLabel.CSSUpdate();
            Add(_balanceLabel);
        }
    }
}
