/*
 * Shows a chat message's delivery progress and whether it was modified or deleted. A container
 * holds the progress icon, and a separate label carries the modified or deleted marker. Init sets
 * the starting look from the message flags, and each Update method moves the display to one state
 * and refreshes the parts it changed. Progress is shown only when reports are enabled, while the
 * modifier marker is applied either way.
 */
using Ozeki.Web;

namespace Ozeki
{
	public class OzGPC_DeliveryProgressIndication : OzGPC_List
	{
		private OzMessage _message;
		private bool _withReports;
		private OzGPC_Container _imageContainer;
		private OzGPC_Label _icon;

		private const string Class_Border = "ChatMessageIndicator_Default";
		private const string Class_Viewed = "ChatMessage_Viewed";
		private const string Class_Modifier = "ChatMessageModifier";
		private const string Class_Deleted = "ChatMessageModifier_Deleted";
		private const string Class_Modified = "ChatMessageModifier_Modified";

		private const string Img_Loading = "loading.svg";
		private const string Img_Submitted = "cloud_chat_grey.svg";

		public OzGPC_DeliveryProgressIndication(OzMessage message, bool withReports)
		{
			this.ItemDistance = "0";
			_message = message;
			_withReports = withReports;

			this.AddClass("ChatMessageIndicator");

			_imageContainer = new OzGPC_Container();
			_imageContainer.AddClass("ChatMessageIndicator_Icon");

			_icon = new OzGPC_Label();
			_icon.CSS.Box.Display = BoxDisplay.Block;
			_icon.CSSUpdate();

			this.AddItems(_imageContainer, _icon);
			this.Init();
		}

		public void Init()
		{
			// Flags are checked from the furthest stage down, so a viewed message shows as viewed
			// even if the delivered and submitted flags are also set. The border class marks only
			// the delivered and viewed stages.
			if (_withReports) {
				if (_message.IsViewed) { // 3 - viewed
					this.AddClass(Class_Border);

					OzGPC_Label icon = new OzGPC_Label();
					icon.Class = Class_Viewed;
					_imageContainer.Content = icon;
				}
				else if (_message.IsDelivered) { // 2 - delivered
					_imageContainer.Content = null;
					this.AddClass(Class_Border);
				}
				else if (_message.IsSubmitted) { // 1 - submitted
					_imageContainer.Content = new OzGPC_Image(Img_Submitted);
					this.RemoveClass(Class_Border);
				}
				else { // 0 - sending
					_imageContainer.Content = new OzGPC_Image(Img_Loading);
					this.RemoveClass(Class_Border);
				}
			}

			if (_message.IsModified || _message.IsDeleted) {
				SetIconStyle();
			}
		}

		private void SetIconStyle()
		{
			// Deleted takes precedence over modified when both flags are set.
			_icon.Class = Class_Modifier;
			if (_message.IsDeleted) {
				_icon.AddClass(Class_Deleted);
			}
			else if (_message.IsModified) {
				_icon.AddClass(Class_Modified);
			}

			_icon.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
			_icon.CSSUpdate();
			_icon.Refresh();
		}

		/// <summary>
		/// After an edit or delete, progress goes back to the loading image and the border is
		/// dropped, as if the message were being sent again.
		/// </summary>
		public void Update_ModifiedOrDeleted()
		{
			SetIconStyle();
			if (_withReports) {
				_imageContainer.Content = new OzGPC_Image(Img_Loading);
				_imageContainer.Refresh();
			}
			this.RemoveClass(Class_Border);
			this.RefreshClass();
		}

		public void Update_Deleted()
		{
			Update_Sending();
			SetIconStyle();
		}

		public void Update_Sending()
		{
			if (_withReports) {
				_imageContainer.Content = new OzGPC_Image(Img_Loading);
				_imageContainer.Refresh();
				this.RemoveClass(Class_Border);
				this.RefreshClass();
			}
		}

		public void Update_Submitted()
		{
			if (_withReports) {
				_imageContainer.Content = new OzGPC_Image(Img_Submitted);
				_imageContainer.Refresh();
			}
		}

		public void Update_Delivered()
		{
			if (_withReports) {
				// The delivered stage clears the icon and relies on the border class alone.
				_imageContainer.Content = null;
				this.AddClass(Class_Border);
				this.RefreshClass();
				_imageContainer.Refresh();
			}
		}

		public void Update_Viewed()
		{
			if (_withReports) {
				this.AddClass(Class_Border);

				OzGPC_Label icon = new OzGPC_Label();
				icon.Class = Class_Viewed;
				_imageContainer.Content = icon;

				this.RefreshClass();
				_imageContainer.Refresh();
			}
		}
	}
}
