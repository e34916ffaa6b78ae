/*
 * Shows the P2P transport configuration as a generated form in a vertical, responsive list. Every
 * modification hands the configuration object back to the config manager. If no configuration
 * exists, an error is logged and the page stays empty.
 */
namespace Ozeki
{
	public class Page_ChatServerSettings : OzGPC_List
	{
		OzGPC_GForm _form;

		public Page_ChatServerSettings()
		{
			Orientation = OzListItemType.Vertical;
			IsResponsive = true;
			CSS.Box.Width = "100%";
			CSS.Box.Padding = "10px";
			CSSUpdate();

			CreateConfigForm();
		}

		void CreateConfigForm()
		{
			var formFactory = new OzFormFactory_DropMsgBox("Configuration", "Configuration completed", "", "");
			var formEntity  = OzFeatureP2PTransport.Config;
			// Returns before creating _form, so _form stays null, and DisposeForm relies on that
			// null check.
			if (formEntity == null)
			{
				OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error, "Could not load configuration");
				return;
			}

			_form = (OzGPC_GForm)formFactory.Create(formEntity);
			_form.CSS.Box.Flex = "0";
			_form.CSSUpdate();

			_form.OnModify += Form_OnModify;

			Add<OzGPC_GForm>(_form);
		}

		/// <summary>
		/// The form edits the configuration object itself, so passing that same object to
		/// UpdateItem is enough to apply the changes.
		/// </summary>
		void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			OzConfigManager.Instance.UpdateItem(OzFeatureP2PTransport.Config);
		}

		#region Dispose

		/// <summary>
		/// Dispose resources
		/// </summary>
		public override void Dispose()
		{
			if (IsDisposed) { return; }
			lock (SYNC)
			{
				// The second check inside the lock stops two threads that both passed the first
				// check from disposing twice.
				if (IsDisposed) { return; }
				DisposeForm();
				base.Dispose();
			}
		}

		void DisposeForm()
		{
			if (_form == null) { return; }
			// Unsubscribes before disposing so that the form no longer holds a reference back to
			// this page.
			_form.OnModify -= Form_OnModify;
			_form.Dispose();
			_form = null;
		}
		#endregion Dispose
	}
}
