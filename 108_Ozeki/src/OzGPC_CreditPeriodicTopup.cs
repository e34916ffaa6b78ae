/*
 * Admin panel for the automatic topup settings of one OzPowerCredits: a styled box holding a
 * title, a description and a form that edits the power's TopupConfig. Each full render rebuilds
 * these children. Saving the form writes the edited item back to the power and calls
 * saveTopupConfig, while cancelling leaves the power untouched.
 */
using System;
using Ozeki;
using Ozeki.Common;
using Ozeki.Gui;

namespace Ozeki
{
	public class OzGPC_CreditPeriodicTopup : OzGPC_List
	{
		//--------------------------------------------------------------------
		#region Member variables, properties
		//--------------------------------------------------------------------
		OzPowerCredits _powerCredits;
		//--------------------------------------------------------------------
		#endregion
		//--------------------------------------------------------------------

		//--------------------------------------------------------------------
		#region Constructor
		//--------------------------------------------------------------------
		public OzGPC_CreditPeriodicTopup(OzPowerCredits powerCredits)
		{
			// The power object is kept so the form can read its TopupConfig and the save handlers
			// can write back to it.
			_powerCredits = powerCredits;
            setup();
		}
		//--------------------------------------------------------------------
		private void setup()
		{
			// Box styling is applied once here. CSSUpdate follows the CSS changes, the same order
			// used for every label and form in this panel.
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
        #region Update
        //--------------------------------------------------------------------
        public override void IndexB(OzHttpRequestParams r)
        {
			// Rebuilding the layout before Refresh and the base render means every page load shows
			// a form bound to the power's current TopupConfig.
			refreshLayout();
			Refresh();
			base.IndexB(r);
        }
        //................................................................
		private void refreshLayout()
		{
			// Existing children are cleared first, so repeated renders do not stack duplicate
			// titles and forms.
			Clear(false);
			//.................
			OzGPC_Label title = new OzGPC_Label();
			title.Text = "Auto topup";
			title.CSS.Text.FontSize = "36px";
			title.CSS.Text.FontWeight = OzFontWeight.Bold;
			title.CSSUpdate();
			Add(title);
			//.................
			OzGPC_Label descr = new OzGPC_Label();
			descr.Text = "Automatically topup the credits of this user.";
			descr.CSS.Text.FontSize = "24px";
			descr.CSS.Text.FontWeight = OzFontWeight.Normal;
			descr.CSSUpdate();
			Add(descr);
			//.................
			OzGPC_GForm form = createForm();
			Add(form);
			//.................
		}
		//................................................................
		private OzGPC_GForm createForm()
		{
			OzGForm_Style s = new OzGForm_Style();
			s.ButtonType = OzButtonSet.OkCancel;
			s.IsDescriptionEnabled = true;
			s.IsTabcontrolEnabled = true;
            // The form is built for the power's current TopupConfig. It is set to the Modify
            // action type, with OK and Cancel buttons and with the description and tab control
            // enabled.
            OzGPC_GForm gformTopupConfig = OzGFormAdmin.Admin(_powerCredits.TopupConfig, "Topup config updated.");
			gformTopupConfig.CSS.Box.Margin = "10px";
			gformTopupConfig.CSSUpdate();
			gformTopupConfig.FormStyle = s;
			gformTopupConfig.ActionType = OzGPC_GForm.OzGFormActionType.Modify;
			subscribeFormEvents(gformTopupConfig);
			return gformTopupConfig;
		}
		//................................................................
		private void subscribeFormEvents(OzGPC_GForm form)
		{
			form.OnAdd += new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnAdd);
			form.OnModify += new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnModify);
			form.OnCancel += new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnCancel);
		}
		//................................................................
		private void unsubscribeFormEvents(OzGPC_GForm form)
		{
			form.OnAdd -= new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnAdd);
			form.OnModify -= new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnModify);
			form.OnCancel -= new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnCancel);
		}
		//................................................................
		void Form_OnAdd(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			// Add is handled like Modify, so either event stores the submitted config.
			Form_OnModify(sender, e);
		}
		//................................................................
		void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			// The item is cast with as, so an item of any other type sets TopupConfig to null
			// before saveTopupConfig runs.
			_powerCredits.TopupConfig = e.Item as OzTopupConfig;
			_powerCredits.saveTopupConfig();
		}
		//................................................................
		void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			// Cancel changes nothing, so the power keeps its previous TopupConfig.
			;
		}
        //--------------------------------------------------------------------
        #endregion
        //--------------------------------------------------------------------
	}
}
