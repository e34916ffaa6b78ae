/*
 * Builds a panel with a heading, a hint, a text box prefilled with 100 and an Add button that
 * changes the user's credits through the OzPowerCredits object given to the constructor. On click,
 * the text is parsed as an int. A value that does not parse is logged and ignored. A negative
 * amount larger than the balance is cut, so the balance is brought to zero rather than below it.
 */
namespace Ozeki
{
    public class OzGPC_CreditAdd : OzGPC_List
    {
        /*
         *
         * Create/design the credit adding control where the user can add credits.
         * 
         */

        //==================================================================
        // -- new()

        public OzGPC_CreditAdd(OzPowerCredits powerCredits)
        {
            _powerCredits = powerCredits;

            setup();
            createLabel();
        }

        //==================================================================
        // -- subordinate

        OzPowerCredits _powerCredits;
        /// <summary>
        /// Kept as a field because the click handler reads its Value after the user edits it.
        /// </summary>
        OzGPC_TextBox _balanceToAdd;

        //==================================================================
        // -- setup()

        void setup()
        {
            this.CSS.Box.Padding = PX(10);
            this.CSS.Box.Width = PC(100);
            this.CSS.Border.Width = PX(1);
            this.CSS.Border.Style = OzBorderStyle.Solid;
            this.CSS.Border.ColorStr = "#cecece";
            this.CSS.Border.Radius = PX(5);
            this.CSS.Background.ColorStr = "#dedede";
            this.CSSUpdate();

        }

        //==================================================================
        // -- Event management

        void createLabel()
        {
            var balanceLabel = new OzGPC_Label();
            balanceLabel.Text = "Add credits";
            balanceLabel.CSS.Text.FontSize = PX(36);
            balanceLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            balanceLabel.CSSUpdate();
            Add(balanceLabel);

            var summalyLabel = new OzGPC_Label();
            summalyLabel.Text = "Use positive numbers to add credits, use negative to take away.";
            summalyLabel.CSS.Text.FontSize = PX(24);
            summalyLabel.CSS.Text.FontWeight = OzFontWeight.Normal;
            summalyLabel.CSSUpdate();
            Add(summalyLabel);

            _balanceToAdd = new OzGPC_TextBox();
            _balanceToAdd.Value = "100";
            _balanceToAdd.CSS.Text.FontSize = PX(36);
            _balanceToAdd.CSS.Text.FontWeight = OzFontWeight.Normal;
            _balanceToAdd.CSSUpdate();
            Add(_balanceToAdd);

            var buttonAdd = new OzGPC_Button("Add");
            buttonAdd.CSS.Text.FontSize = PX(24);
            buttonAdd.CSS.Box.Height = PX(45);
            buttonAdd.Class = "OzGreenControlButton OzControlButton";
            buttonAdd.JS.OnClick += Add_OnClick;
            Add(buttonAdd);


        }

        private void Add_OnClick(object sender, OzAjaxUpdateArgs e)
		{
            // Read before parsing so the clamp below can compare against the current balance.
            int balance = _powerCredits.GetCreditCount();

            if (!int.TryParse(_balanceToAdd.Value, out int a))
			{
                OzLogger.Log(_powerCredits.LogSource, LogLevel.Error, "Error while trying to add balance. Invalid value enterd on form.");
                return;
            }

            // Example: balance 30 and input -50 sum to -20, so a becomes -30 and the balance ends
            // at 0. Input -10 sums to 20 and is left unchanged.
            if (a + balance < 0)
			{
                a = -1 * balance;
			}

            // The session's user ID is recorded as the creator of the change.
            var creator = e.Session.UserID;
            _powerCredits.AddCredits(creator, a);
        }
    }
}
