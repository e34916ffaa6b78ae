/*
 * Shows a boxed, large-type display of an OzPowerCredits balance that is built lazily and
 * refreshed only when the count changes. The balance is read once in the constructor. Both the
 * page load in IndexB and the periodic Ajax check call updateBalanceIfNeeded before the base
 * class. The first call styles the box and adds the labels. Later calls rewrite the number only
 * when it differs from the last value shown.
 */
using Ozeki.Ext.SMS;

namespace Ozeki
{
	public class OzGPC_CreditBalance : OzGPC_List
	{
		OzPowerCredits _powerCredits;
		/// <summary>
		/// Holds the last balance shown, which is compared against the current count to decide
		/// whether to refresh.
		/// </summary>
		int _previousBalance;
		/// <summary>
		/// Stays false until the labels exist, so the first update always builds them even if the
		/// balance has not changed.
		/// </summary>
		bool _displayed;

		OzGPC_Label _balanceLabel;

		public OzGPC_CreditBalance( OzPowerCredits powerCredits)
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
			// Example: 50 is shown and the count is still 50, so nothing happens; if the count
			// drops to 48, the label is set to "48" and refreshed.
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
			// The box styling is applied here rather than in the constructor, so it only appears
			// once content is added.
			CSS.Box.Padding="10px";
			CSS.Border.Width="1px";
			CSS.Border.Style=OzBorderStyle.Solid;
			CSS.Border.ColorStr="#cecece";
			CSS.Border.Radius="5px";
			CSS.Background.ColorStr="#dedede";
			CSSUpdate();

			var l=new OzGPC_Label();
			l.Text="Credits";
			l.CSS.Text.FontSize="36px";
			l.CSS.Text.FontWeight=OzFontWeight.Bold;
			l.CSSUpdate();
			Add(l);



			_balanceLabel=new OzGPC_Label();
			_balanceLabel.Text=_previousBalance.ToString();
			_balanceLabel.CSS.Text.FontSize="120px";
			_balanceLabel.CSS.Text.FontWeight=OzFontWeight.Bold;
			_balanceLabel.CSSUpdate();
			Add(_balanceLabel);


		}
	}
}
