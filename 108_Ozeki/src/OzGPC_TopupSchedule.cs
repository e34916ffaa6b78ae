/*
 * Panel showing the last and next automatic topup times for one OzPowerCredits. It remembers the
 * last topup date and config string it displayed. On each full render or ajax update check, it
 * compares them with the power's current values. The labels are built on first use, and afterwards
 * only their text is rewritten and refreshed when something has changed.
 */
using System;
using Ozeki;
using Ozeki.Common;
using Ozeki.Gui;

namespace Ozeki
{
	public class OzGPC_TopupSchedule : OzGPC_List
	{
		//--------------------------------------------------------------------
		#region Member variables, properties
		//--------------------------------------------------------------------
		OzPowerCredits _powerCredits;
		/// <summary>
		/// Snapshots taken in the constructor. A change in either one triggers a label update.
		/// </summary>
		DateTime _previousTopupDate;
		string _previousTopupConfig;
		/// <summary>
		/// False until the labels exist. While it is false, updateTopupDateIfNeeded builds the
		/// labels even if nothing has changed.
		/// </summary>
		bool _displayed;

		OzGPC_Label _lastTopupDateLabel;
		OzGPC_Label _nextTopupDateLabel;
		//--------------------------------------------------------------------
		#endregion
		//--------------------------------------------------------------------

		//--------------------------------------------------------------------
		#region Constructor, initialization
		//--------------------------------------------------------------------
		public OzGPC_TopupSchedule(OzPowerCredits powerCredits)
		{
			_powerCredits = powerCredits;
			_previousTopupDate = _powerCredits.LastTopupDate;
			_previousTopupConfig = _powerCredits.TopupConfigString;
			setup();
		}
		//....................................................................
		private void setup()
		{
			ItemDistance = "5px";
			CSS.Box.Width = "100%";
			CSS.Box.Padding = "10px";
			CSS.Border.Width = "1px";
			CSS.Border.Style = OzBorderStyle.Solid;
			CSS.Border.ColorStr = "#cecece";
			CSS.Border.Radius = "5px";
			CSS.Background.ColorStr = "#dedede";
			CSSUpdate();
		}
		//--------------------------------------------------------------------
		#endregion
		//--------------------------------------------------------------------

		//--------------------------------------------------------------------
		#region Updates, refreshes
		//--------------------------------------------------------------------
		public override void IndexB(OzHttpRequestParams r)
		{
			updateTopupDateIfNeeded();
			base.IndexB(r);
		}
		//................................................................
		protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r)
		{
			// The ajax path runs the same check, so the dates update without a full page render.
			updateTopupDateIfNeeded();
			base.IndexAjax_UpdateIfNeeded(r);
		}
		//................................................................
		#endregion
		//--------------------------------------------------------------------

		#region Helper methods
		private void updateTopupDateIfNeeded()
		{
			DateTime topdate = _powerCredits.LastTopupDate;
			string	 topConfStr = _powerCredits.TopupConfigString;
			// Returns early only when the date, the config and the display state all match. For
			// example, editing the topup config changes the config string, so the next date is
			// recomputed even though the last date is unchanged.
			if (topdate == _previousTopupDate && _previousTopupConfig == topConfStr && _displayed) return;
			
			_previousTopupDate = topdate;
			_previousTopupConfig = topConfStr;
			
			// The labels are created here on the first pass, which is why they are non-null by the
			// time their text is set below.
			if (!_displayed)
			{
				_displayed = true;
				createScheduleDidplay();
			}

			// Overwrites the unformatted text set when the label was created, giving the
			// yyyy-MM-dd HH:mm:ss form.
			_lastTopupDateLabel.Text = _previousTopupDate.ToString("yyyy-MM-dd HH:mm:ss");
			_nextTopupDateLabel.Text = _powerCredits.GetNextTopupDate();
			_lastTopupDateLabel.Refresh();
			_nextTopupDateLabel.Refresh();

		}
		//................................................................
		private void createScheduleDidplay()
		{
			// Builds the title, two caption labels and two value labels in display order. Only the
			// value labels are kept in fields for later updates.
			OzGPC_Label schedTitle = new OzGPC_Label();
			schedTitle.Text = "Schedule";
			schedTitle.CSS.Text.FontSize = "36px";
			schedTitle.CSS.Text.FontWeight = OzFontWeight.Bold;
			schedTitle.CSSUpdate();
			Add(schedTitle);
			//................
			OzGPC_Label lastTopupTitle = new OzGPC_Label();
			lastTopupTitle.Text = "Last automatic topup:";
			lastTopupTitle.CSS.Text.FontSize = "14px";
			lastTopupTitle.CSSUpdate();
			Add(lastTopupTitle);
			//................
			_lastTopupDateLabel = new OzGPC_Label();
			_lastTopupDateLabel.Text = _previousTopupDate.ToString();
			_lastTopupDateLabel.CSS.Text.FontSize = "36px";
			_lastTopupDateLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
			_lastTopupDateLabel.CSSUpdate();
			Add(_lastTopupDateLabel);
			//................
			OzGPC_Label nextTopupTitle = new OzGPC_Label();
			nextTopupTitle.Text = "Next automatic topup:";
			nextTopupTitle.CSS.Text.FontSize = "14px";
			nextTopupTitle.CSSUpdate();
			Add(nextTopupTitle);
			//................
			_nextTopupDateLabel = new OzGPC_Label();
			_nextTopupDateLabel.Text = _powerCredits.GetNextTopupDate();
			_nextTopupDateLabel.CSS.Text.FontSize = "36px";
			_nextTopupDateLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
			_nextTopupDateLabel.CSSUpdate();
			Add(_nextTopupDateLabel);
			//................
		}
		#endregion
	}
}
