/*
 * Assembles the full credit page. A horizontal row holds the balance and schedule panels, followed
 * by the add-credits panel and the automatic topup panel. All of them share the same
 * OzPowerCredits object.
 */
namespace Ozeki
{
	public class OzGPC_CreditManagement : OzGPC_List
	{
		/*
         *
         * Create/design the credit management control
         * 
         */

		//==================================================================
		// -- new()

		public OzGPC_CreditManagement(OzPowerCredits powerCredits)
		{
			_powerCredits = powerCredits;

			setup();

			// The row spans the full width, with 10 px between the balance and schedule panels.
			OzGPC_List small = new OzGPC_List();
			small.Orientation = OzListItemType.Horizontal;
			small.Orientation = OzListItemType.Horizontal;
			small.ItemDistance = PX(10);
			small.CSS.Box.Width = PC(100);
			small.CSSUpdate();

			small.Add(new OzGPC_CreditBalance(powerCredits));
			small.Add(new OzGPC_TopupSchedule(powerCredits));

			Add(small);
			Add(new OzGPC_CreditAdd(powerCredits));
			Add(new OzGPC_CreditPeriodicTopup(powerCredits));
		}

		//==================================================================
		// -- subordinate

		OzPowerCredits _powerCredits;

		//==================================================================
		// -- setup()

		void setup()
		{
			this.CSS.Box.Padding = PX(10);
			this.CSSUpdate();

		}
	}
}
