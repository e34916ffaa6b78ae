/*
 * Shows installed chat bots as a list panel, with an add icon in the caption and a count label in
 * the footer. Both the list and the count select connections that are OzC_ChatBot but not OzC_Any.
 * The list is sorted by type nice name, then by name.
 */
using OzGPCTools;

namespace Ozeki
{
	public class OzGPC_AI_ChatBotList : OzGPC_ConnectionList
	{
		// Component IDs
		private const string InstallConnectionLink = "AIBots";
		public override string AddPageName => InstallConnectionLink;
		private OzGPC_Label _countLabel;

		public OzGPC_AI_ChatBotList() : base()
		{
			// Init is overridden as empty, so a virtual call to Init does nothing. The base setup
			// runs through this explicit base.Init call instead.
			base.Init();
		}

		protected override void Init() { }

		protected override void InitCaption()
		{
			CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon(Title);
			// The no-cache random string appended to the add link makes each rendered URL
			// different.
			CaptionRight.Content = new OzGPC_AddIcon(
				"?a=" + AddPageName + CyneTraStrings.NoCacheRandomString(),
				"/addplus.svg");
		}

		public override string Icon =>
			"OzIcon_social_media/038-chat.svg";

		public override string Title =>
			"Chat bots";

		protected override string AddDescription()
		{
			return "No chat bots are installed. To chat with a model, you need to setup a chat bot. Multiple chat bots can use the same model. Click on the link bellow to create a chat bot!";
		}

		public override string AddText => "Add new chat bot...";

		protected override OzGPC displayItem(OzManagedItem item)
		{
			return new OzGPC_ConnectionPreview(item as OzC, false);
		}

		protected override List<OzC> CreateFilterConnectionList()
		{
			return OzConnectionManager.Instance.Select().Where(x => x is OzC_ChatBot && !(x is OzC_Any)).Query()
				.OrderBy(c => c.EntityDescription.NiceTypeName)
				.ThenBy(c => c.Name).ToList();
		}

		protected override OzGPC CreateCustomFooter(int fileteredCount)
		{
			// The footer label is kept in _countLabel so that IndexB can set its text on each
			// request.
			return _countLabel = new OzGPC_Label();
		}

		public override void IndexB(OzHttpRequestParams requestParams)
		{
			string plural = "chat bot";

			// Uses the same filter as CreateFilterConnectionList. The count 0 gives "Please
			// install a chat bot!", 1 gives "1 chat bot installed", and 3 gives "3 chat bots
			// installed". The text is set before base.IndexB runs.
			var count = OzConnectionManager.Instance.Select().Where(x => x is OzC_ChatBot && !(x is OzC_Any)).Length;
			if (count == 0)
			{
				_countLabel.Text = $"Please install a {plural}!";
			}
			else if (count > 1)
			{
				_countLabel.Text = count.ToString() + " " + plural + "s installed";
			}
			else
			{
				_countLabel.Text = count.ToString() + " " + plural + " installed";
			}

			base.IndexB(requestParams);
		}
	}
}
