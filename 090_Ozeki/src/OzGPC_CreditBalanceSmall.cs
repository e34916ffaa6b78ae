/*
 * A compact form of the credit balance control. It uses the same lazy build and change check, but
 * shows a single unstyled label holding just the number, with no heading or panel styling.
 */
namespace Ozeki
{
	public class OzGPC_CreditBalanceSmall : OzGPC_List
	{
		/*
         *
         * Create/design the credit balance label control
         * 
         */

		//==================================================================
		// -- new()

		public OzGPC_CreditBalanceSmall(OzPowerCredits powerCredits)
		{
			_powerCredits = powerCredits;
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
			// Read on every full render and ajax pass. The label is rewritten only when this value
			// differs from the last one shown, or when the label is not built yet.
			int b = _powerCredits.GetCreditCount();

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
		/// Called once, from the first update pass, which also sets _displayed so the label is not
		/// built twice.
		/// </summary>
		void createLabel()
		{
			_balanceLabel = new OzGPC_Label();
			_balanceLabel.Text = _previousBalance.ToString();
			_balanceLabel.CSSUpdate();
			Add(_balanceLabel);
		}
	}
}
