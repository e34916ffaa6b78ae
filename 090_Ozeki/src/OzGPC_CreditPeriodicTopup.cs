/*
 * Shows an editable form for the automatic topup settings held by OzPowerCredits. The whole
 * content is cleared and rebuilt on every full render, so the form always starts from the current
 * TopupConfig object. Saving the form, whether reported as an add or a modify, stores the
 * submitted item back as TopupConfig and persists it.
 */
namespace Ozeki
{
	public class OzGPC_CreditPeriodicTopup : OzGPC_List
	{
		/*
         *
         * Create/design the periodic topup control
         * 
         */

		//==================================================================
		// -- new()

		public OzGPC_CreditPeriodicTopup(OzPowerCredits powerCredits)
		{
			_powerCredits = powerCredits;
			setup();
		}

		//==================================================================
		// -- subordinate

		OzPowerCredits _powerCredits;

		//==================================================================
		// -- setup()

		void setup()
		{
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
			// Rebuilt before the base render, so the output reflects the latest TopupConfig.
			refreshLayout();

			this.Refresh();

			base.IndexB(r);
		}

		private void refreshLayout()
		{
			// Removes the children from the previous render so the headings and form are not added
			// twice.
			this.Clear(false);

			var balanceLabel = new OzGPC_Label();
			balanceLabel.Text = "Auto topup";
			balanceLabel.CSS.Text.FontSize = PX(36);
			balanceLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
			balanceLabel.CSSUpdate();
			Add(balanceLabel);

			var summalyLabel = new OzGPC_Label();
			summalyLabel.Text = "Automatically topup the credits of this user.";
			summalyLabel.CSS.Text.FontSize = PX(24);
			summalyLabel.CSS.Text.FontWeight = OzFontWeight.Normal;
			summalyLabel.CSSUpdate();
			Add(summalyLabel);

			OzGPC_GForm formTopup = createForm();
			Add(formTopup);
		}

		private OzGPC_GForm createForm()
		{
			OzGForm_Style S = new OzGForm_Style();
			S.ButtonType = OzButtonSet.OkCancel;
			S.IsDescriptionEnabled = true;
			S.IsTabcontrolEnabled = true;

			// The form is bound directly to the current TopupConfig object of _powerCredits.
			OzGPC_GForm formTopup = OzGFormAdmin.Admin(_powerCredits.TopupConfig, "Topup config updated.", "", "");

			formTopup.CSS.Box.Margin = PX(10);
			formTopup.CSSUpdate();

			formTopup.FormStyle = S;
			// Modify mode, so the form edits the given config item rather than creating a new one.
			formTopup.ActionType = OzGPC_GForm.OzGFormActionType.Modify;

			subscribeFormEvents(formTopup);

			return formTopup;
		}

		private void subscribeFormEvents(OzGPC_GForm form)
		{
			form.OnAdd += Form_OnAdd;
			form.OnModify += Form_OnModify;
			form.OnCancel += Form_OnCancel;
		}

		private void unsubscribeFormEvents(OzGPC_GForm form)
		{
			form.OnAdd -= Form_OnAdd;
			form.OnModify -= Form_OnModify;
			form.OnCancel -= Form_OnCancel;
		}

		/// <summary>
		/// Both events are handled alike, so the config is saved whichever action the form reports.
		/// </summary>
		private void Form_OnAdd(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			Form_OnModify(sender, e);
		}

		private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			// Replaces the config object before saving, so saveTopupConfig persists the submitted
			// values.
			_powerCredits.TopupConfig = e.Item as OzTopupConfig;
			_powerCredits.saveTopupConfig();
		}

		private void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			
		}
	}
}
