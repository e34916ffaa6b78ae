/*
 * Builds the credit administration page for one OzPowerCredits by stacking child controls that all
 * receive the same power. The top row lays out a balance display and a top-up schedule side by
 * side at full width. The add-credits form and the periodic top-up control follow below it. The
 * container itself only gets padding.
 */
using Ozeki.Ext.SMS;

namespace Ozeki
{
	public class OzGPC_CreditManagement : OzGPC_List
	{
		OzPowerCredits _powerCredits;

		public OzGPC_CreditManagement( OzPowerCredits powerCredits)
		{
			this._powerCredits=powerCredits;

			setup();

			// A horizontal inner list places the balance and schedule controls next to each other,
			// 10px apart.
			var topupList=new OzGPC_List();
			topupList.Orientation=OzListItemType.Horizontal;
			topupList.Orientation=OzListItemType.Horizontal;
			topupList.ItemDistance="10px";
			topupList.CSS.Box.Width="100%";
			topupList.CSSUpdate();
			topupList.Add(new OzGPC_CreditBalance(powerCredits));
			topupList.Add(new OzGPC_TopupSchedule(powerCredits));
			base.Add(topupList);

			
			Add(new OzGPC_CreditAdd(powerCredits));
			Add(new OzGPC_CreditPeriodicTopup(powerCredits));

			

		}

		void setup()
		{
			CSS.Box.Padding="10px";
			CSSUpdate();
		}
	}


}
