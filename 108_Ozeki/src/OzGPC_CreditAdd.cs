/*
 * Builds a styled panel with a heading, an instruction label, a numeric text box and an Add button
 * that changes the credit balance of the given OzPowerCredits. The constructor stores the power,
 * styles the container, then builds the children. The button's click handler parses the text box,
 * limits a negative amount so the balance stops at zero, and passes the amount to AddCredits with
 * the session's user ID.
 */
using Ozeki.Ext.SMS;

namespace Ozeki
{
	public class OzGPC_CreditAdd : OzGPC_List
	{
		OzPowerCredits _powerCredits;

		/// <summary>
		/// Kept as a field because the click handler reads its Value at click time; the labels are
		/// not kept.
		/// </summary>
		OzGPC_TextBox _balanceToAdd;

		public OzGPC_CreditAdd( OzPowerCredits powerCredits)
		{
			// The power must be stored before the children are built, because the click handler
			// reads it.
			this._powerCredits=powerCredits;
			setup();
			createLabel();
		}

		void setup()
		{
			CSS.Box.Padding="10px";
			CSS.Box.Width="100%";
			CSS.Border.Width="1px";
			CSS.Border.Style=OzBorderStyle.Solid;
			CSS.Border.ColorStr="#cecece";
			CSS.Border.Radius="5px";
			CSS.Background.ColorStr="#dedede";
			CSSUpdate();
		}

		void createLabel()
		{
			var l=new OzGPC_Label();
			l.Text="Add credits";
			l.CSS.Text.FontSize="36px";
			l.CSS.Text.FontWeight=OzFontWeight.Bold;
			l.CSSUpdate();
			Add(l);

			var l2=new OzGPC_Label();
			l2.Text="Use positive numbers to add credits, use negative to take away.";
			l2.CSS.Text.FontSize="24px";
			l2.CSS.Text.FontWeight=OzFontWeight.Normal;
			l2.CSSUpdate();
			Add(l2);

			_balanceToAdd=new OzGPC_TextBox();
			// Starts at 100, so pressing Add without editing adds 100 credits.
			_balanceToAdd.Value="100";
			_balanceToAdd.CSS.Text.FontSize="36px";
			_balanceToAdd.CSS.Text.FontWeight=OzFontWeight.Normal;
			_balanceToAdd.CSSUpdate();
			Add(_balanceToAdd);

			var b=new OzGPC_Button("Add");
			b.CSS.Text.FontSize="24px";
			b.CSS.Box.Height="45px";
			b.Class="OzGreenControlButton OzControlButton";
			// Runs on the server through the Ajax click event, which supplies the session used to
			// name the user.
			b.JS.OnClick+=Add_OnClick;
			
			Add(b);
			
			
		}

		private void Add_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			int balance=_powerCredits.GetCreditCount();
			int toAdd;
			// Text that is not an integer is only logged, and the balance is left unchanged.
			if(!int.TryParse(_balanceToAdd.Value, out toAdd) )
			{
				OzLogger.Log(_powerCredits.LogSource, LogLevel.Error, "Error while trying to add balance. Invalid value enterd on form.");
				return;
			}
			//balance cannot go below 0.
			if( balance+toAdd<0)
			{
				// Example: balance 30 and input -50 gives 30 - 50 = -20, so toAdd becomes -30 and
				// the new balance is 0.
				toAdd=-1*balance;
			}

			// The session user ID is recorded with the credit event, so the log shows who changed
			// the balance.
			string user=e.Session.UserID;
			_powerCredits.AddCredits(user,toAdd);

			
			
		}

	}
}
