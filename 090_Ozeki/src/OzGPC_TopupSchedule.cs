/*
 * Shows when the last automatic topup happened and when the next one is due, and keeps both labels
 * current. Each full render and ajax update pass reads the last topup date and the config string
 * from OzPowerCredits. If either differs from the values last shown, or nothing is built yet, the
 * labels are updated and refreshed. Controls are created lazily on the first pass, and the
 * next-date text comes from GetNextTopupDate.
 */
using System;

namespace Ozeki
{
	public class OzGPC_TopupSchedule : OzGPC_List
	{
		/*
         *
         * Create/design the topup schedule control
         * 
         */

		//==================================================================
		// -- new()

		public OzGPC_TopupSchedule(OzPowerCredits powerCredits)
		{
			_powerCredits = powerCredits;
			_previousTopupDate = _powerCredits.LastTopupDate;
			// The config string is remembered alongside the date, so a saved config change also
			// triggers a redraw even when the last topup date is unchanged.
			_previousTopupConfig = _powerCredits.TopupConfigString;

			setup();
		}

		//==================================================================
		// -- subordinate

		OzPowerCredits _powerCredits;
		DateTime _previousTopupDate;
		string _previousTopupConfig;
		bool _displayed;
		OzGPC_Label _lastTopupDateLabel;
		OzGPC_Label _nextTopupDateLabel;

		//==================================================================
		// -- setup()

		void setup()
		{
			// 5 px between the stacked labels.
			this.ItemDistance = PX(5);

			this.CSS.Box.Width = PC(100);
			this.CSS.Box.Padding = PX(10);
			this.CSS.Border.Width = PX(1);
			this.CSS.Border.Style = OzBorderStyle.Solid;
			this.CSS.Border.ColorStr = "#cecece";
			this.CSS.Border.Radius = PX(5);
			this.CSS.Background.ColorStr = "#dedede";
			this.CSSUpdate();

		}

		//==================================================================
		// -- public

		public override void IndexB(OzHttpRequestParams r)
		{
			updateTopupDateIfNeeded();

			base.IndexB(r);
		}

		protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r)
		{
			updateTopupDateIfNeeded();

			base.IndexAjax_UpdateIfNeeded(r);
		}

		void updateTopupDateIfNeeded()
		{
			DateTime date = _powerCredits.LastTopupDate;
			string configString = _powerCredits.TopupConfigString;

			// Example: the date is unchanged but the config string changed, so both labels are
			// rewritten. When all three checks match and the labels are already built, the method
			// returns.
			if (date == _previousTopupDate && _previousTopupConfig == configString && _displayed)
				return;

			_previousTopupDate = date;
			_previousTopupConfig = configString;

			if (!_displayed)
			{
				_displayed = true;
				createScheduleDidplay();
			}

			// On the first pass this overwrites the default ToString text set in
			// createScheduleDidplay with a fixed 24-hour format.
			_lastTopupDateLabel.Text = _previousTopupDate.ToString("yyyy-MM-dd HH:mm:ss");
			_nextTopupDateLabel.Text = _powerCredits.GetNextTopupDate();
			_lastTopupDateLabel.Refresh();
			_nextTopupDateLabel.Refresh();
		}

		/// <summary>
		/// Builds a heading, two captions and two value labels in display order. The value labels
		/// are kept in fields so later passes can update them.
		/// </summary>
		void createScheduleDidplay()
		{
			var balanceLabel = new OzGPC_Label();
			balanceLabel.Text = "Schedule";
			balanceLabel.CSS.Text.FontSize = PX(36);
			balanceLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
			balanceLabel.CSSUpdate();
			Add(balanceLabel);

			var lastTopupLabel = new OzGPC_Label();
			lastTopupLabel.Text = "Last automatic topup:";
			lastTopupLabel.CSS.Text.FontSize = PX(14);
			lastTopupLabel.CSSUpdate();
			Add(lastTopupLabel);

			_lastTopupDateLabel = new OzGPC_Label();
			_lastTopupDateLabel.Text = _previousTopupDate.ToString();
			_lastTopupDateLabel.CSS.Text.FontSize = PX(36);
			_lastTopupDateLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
			_lastTopupDateLabel.CSSUpdate();
			Add(_lastTopupDateLabel);

			var nextTopupLabel = new OzGPC_Label();
			nextTopupLabel.Text = "Next automatic topup:";
			nextTopupLabel.CSS.Text.FontSize = PX(14);
			nextTopupLabel.CSSUpdate();
			Add(nextTopupLabel);

			_nextTopupDateLabel = new OzGPC_Label();
			_nextTopupDateLabel.Text = _powerCredits.GetNextTopupDate();
			_nextTopupDateLabel.CSS.Text.FontSize = PX(36);
			_nextTopupDateLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
			_nextTopupDateLabel.CSSUpdate();
			Add(_nextTopupDateLabel);
		}
	}
}
