/*
 * Shows an unstyled, compact label with an OzPowerCredits balance and keeps it current. The
 * balance is read at construction. The page load and each periodic Ajax check call
 * updateBalanceIfNeeded, which creates the label on the first call. After that, it rewrites and
 * refreshes the label only when the count has changed.
 */
using Ozeki.Ext.SMS;

namespace Ozeki
{
	public class OzGPC_CreditBalanceSmall : OzGPC_List
	{
		OzPowerCredits _powerCredits;
		int _previousBalance;
		/// <summary>
		/// False until createLabel has run; this forces the first update to build the label.
		/// </summary>
		bool _displayed;

		OzGPC_Label _balanceLabel;

		public OzGPC_CreditBalanceSmall( OzPowerCredits powerCredits)
		{
			this._powerCredits=powerCredits;
			_previousBalance=_powerCredits.GetCreditCount();

		}
		//page is being loaded.
		public override void IndexB(OzHttpRequestParams r)
		{

			updateBalanceIfNeeded();
			
			base.IndexB (r);
		}


		//Timer: Check if the value has changed and update it if yes.
		protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r)
		{
			updateBalanceIfNeeded();
			base.IndexAjax_UpdateIfNeeded (r);
		}

		//Updates balance and creates label if needed.
		void updateBalanceIfNeeded()
		{
			
			int currentCredits=_powerCredits.GetCreditCount();
			// Returns early only once the label exists and the balance matches the last value
			// shown.
			if(currentCredits==_previousBalance && _displayed)
				return;

			_previousBalance=currentCredits;

			if(!_displayed)
			{
				_displayed=true;
				createLabel();
			}

			_balanceLabel.Text=_previousBalance.ToString();
			_balanceLabel.Refresh();


		}
		

		void createLabel()
		{
			_balanceLabel=new OzGPC_Label();
			_balanceLabel.Text=_previousBalance.ToString();
			_balanceLabel.CSSUpdate();


			Add(_balanceLabel);
		}
	}
}
