
/*
 * Renders one AI model as a preview row. A 40px icon sits beside a vertical stack holding a
 * hyperlink to the model's details page and a status line that starts with the model's
 * description, cut to 40 by GetFrontWithDots. The preview subscribes to the model's property
 * changes, so a non-null "lastAction" value replaces the status text while the preview is shown.
 * Dispose removes that subscription and disposes the status label.
 */
namespace Ozeki
{
	public class OzGPC_ModelPreview : OzGPC_List
	{
		protected override List<OzHtmlHead> HeadElements()
		{
			return base.HeadElements();
		}

		private OzAIModel aimodel;
		OzGPC_Label statusLine;

		public OzGPC_ModelPreview(OzAIModel model)
		{
			CSS.Box.Padding = "5px";
			CSS.Box.Width = "100%";
			CSS.Border.BorderBottom = "1px solid #dedede";
			CSSUpdate();
			ItemDistance = "5px";
			AddClass("BlueConnectionStatusPreviewItem");

			aimodel = model;
			var ctLinkStatus = new OzGPC_List();
			ctLinkStatus.Orientation = OzListItemType.Vertical;
			ctLinkStatus.Add(CreateLink(aimodel));
			ctLinkStatus.Add(createSatusLine(aimodel));

			var ctIconLinkStatus = new OzGPC_List();
			ctIconLinkStatus.Orientation = OzListItemType.Horizontal;
			ctIconLinkStatus.ItemDistance = "8px";
			ctIconLinkStatus.Add(createIcon(aimodel));
			ctIconLinkStatus.Add(ctLinkStatus);
			Add(ctIconLinkStatus);

			// This subscription is what Dispose removes; until then, the model keeps calling
			// ConnImpl_OnPropertyChanged.
			aimodel.OnPropertyChanged += ConnImpl_OnPropertyChanged;
		}

		private OzGPC createSatusLine(OzAIModel conn)
		{
			var status = CyneTraStrings.GetFrontWithDots(conn.Description, 40);
			// The label is kept in statusLine so the property-change handler can update it later.
			statusLine = new OzGPC_Label(status);
			statusLine.CSS.Box.OverflowX = BoxOverflow.Hidden;
			statusLine.CSSUpdate();
			return statusLine;
		}

		private OzGPC createIcon(OzAIModel aimodel)
		{
			var icon = aimodel.EntityDescription.Attribute<OzA_Icon>();
			string iconUrl = icon.Name;
			// Prefers the non-empty Mini16x16 icon over Name; either one is displayed at 40x40.
			if (!string.IsNullOrEmpty(icon.Mini16x16)) iconUrl = icon.Mini16x16;
			var iconGpc = (OzGPC)new OzGPC_Image(iconUrl);
			iconGpc.CSS.Box.Width = "40px";
			iconGpc.CSS.Box.Height = "40px";

			iconGpc.CSSUpdate();
			return iconGpc;
		}

		/// <summary>
		/// Returns a link to a model's details page
		/// </summary>
		/// <param name="model">The model</param>
		/// <returns>The link</returns>
		private OzGPC CreateLink(OzAIModel model)
		{
			string name = model.Name;
			// A display name from IOzDisplayName overrides Name. Underscores then become spaces,
			// so "my_model" shows as "my model".
			if (model is IOzDisplayName item_dispName) name = item_dispName.GetDisplayName();
			name = name.Replace("_", " ");
			var linkBodyLabel = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(name, 40));
			linkBodyLabel.CSS.Text.FontSize = "22px";
			linkBodyLabel.CSS.Box.OverflowX = BoxOverflow.Hidden;
			linkBodyLabel.CSSUpdate();

			return new OzGPC_Hyperlink(getConnectionURL(model) + CyneTraStrings.NoCacheRandomString(), linkBodyLabel, OzTargetPage._self);
		}

		private string getConnectionURL(OzAIModel aimodel)
		{
			string detailsPage = OzEntityDescription<OzAIModel>.Get.DetailsPageName;
			// The ID is URL-encoded so characters such as "&" in it cannot split the query string.
			return "?a=" + detailsPage +
				 "&ai_model_id=" + CyneTraStrings.UrlEncode(aimodel.ID);
		}

		private void ConnImpl_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
		{
			try
			{
				// If this isn't the property we're looking for, we are not interested
				if (!e.Property.Equals("lastAction")) return;

				// Value null is a likely event, and while waiting for it to return, the previous status
				// get be present, creating a mismatch
				if (e.Value == null)
					return;

				// Update only, if the text actually changed
				string newText = e.Value.ToString();
				// Skips the refresh when the text would not change.
				if (statusLine.Text == newText) return;

				statusLine.Text = newText;
				statusLine.Refresh();
			}
			catch { }
		}

		public override void Dispose()
		{
			if (IsDisposed)
				return;

			// Checked again inside the lock because another thread may have finished disposing
			// between the first check and taking the lock.
			lock (SYNC)
			{
				if (IsDisposed)
					return;

				if (aimodel != null)
				{
					// Unsubscribing stops the model from calling into this preview and its
					// disposed label.
					aimodel.OnPropertyChanged -= ConnImpl_OnPropertyChanged;
				}

				if (statusLine != null)
				{
					statusLine.Dispose();
					statusLine = null;
				}

				base.Dispose();
			}
		}
	}
}
