/*
 * Builds the AI home page: a chat area on the left and, on the right, the model list above the
 * chat bot list. The layout is created in IndexOnce rather than in the constructor. The chat area
 * has a toolbar with a chat bot selector and a Clear button. Below it is a container whose content
 * is swapped whenever the selection changes. With no bot selected, the container shows a splash
 * page with links to add a model or a bot. Clear empties the stored messages of the conversation
 * between the session user and the selected bot.
 */
using System.Linq;

using Ozeki;

namespace Ozeki
{
    public class Page_AI_Home : OzGPC_List
    {
		private OzGPC_ComboBox4ItemManager<OzC> CSelector;
		private OzGPC_Container chatWindow;
        private OzGPC_Button ClearButton;

		public Page_AI_Home()
		{
			this.CSS.Box.Display = BoxDisplay.Flex;
			this.CSS.Box.Flex = "1";
			this.CSS.Box.AlignItems = BoxAlignItems.Stretch;
			CSSUpdate();
		}

        private void CreateHomePage()
        {
			var right = new OzGPC_SplitContainer_TopBottom();
			right.Top = createModels ();
			right.Bottom = createChatBots ();
			right.Splitter.SetRangesInPixels (400, -1);

			var split = new OzGPC_SplitContainer_LeftRight();
			split.Splitter.SetRangesInPixels(-1,400);
			split.Left = createChatdialog();
			split.Right = right;

			Add(split);
        }

		protected override void IndexOnce (OzHttpRequestParams r)
		{
			CreateHomePage ();
		}
			

		private OzGPC createChatdialog()
		{
			var chat = new OzGPC_List ();
			chat.Orientation = OzListItemType.Vertical;
			chat.CSS.Box.Width = "100%";
			chat.CSS.Box.Height = "100%";
			chat.CSSUpdate ();

			// The toolbar must be created first. createChatWindowContainer calls selectChatWindow,
			// which reads CSelector.Value and would fail while CSelector is still null.
			chat.Add (createChatSelectorToolbar ());
			chat.Add (createChatWindowContainer ());

			return chat;
		}
		private OzGPC createChatWindowContainer()
		{
			chatWindow = new OzGPC_Container ();
			chatWindow.CSS.Box.Width = "100%";
			chatWindow.CSS.Box.Height = "100%";
			chatWindow.CSSUpdate ();

			chatWindow.Content = selectChatWindow ();
			return chatWindow;
		}

		private OzGPC createChatSelectorToolbar()
		{
			// Lists only OzC_ChatBot connections from the connection manager, with the given
			// placeholder text.
			CSelector = new OzGPC_ComboBox4ItemManager<OzC>(OzConnectionManager.Instance, x=>x is OzC_ChatBot, "", "- Please select a chat bot -");
			// Index 1 is preselected only when at least one chat bot exists. Otherwise the
			// selector keeps its constructed selection.
			if (OzConnectionManager.Instance.Select().Where (x => x is OzC_ChatBot).Length > 0) {
				CSelector.SelectedIndex = 1;
				
			}
			CSelector.OnInputValueChanged += CSelector_OnInputValueChanged;
			CSelector.CSS.Text.FontSize = "24px";
			CSelector.CSSUpdate ();

			ClearButton = new OzGPC_Button ("Clear");
			ClearButton.Class = "OzAquaControlButton OzControlButton";
			// The auto left margin pushes the button to the far end of the horizontal toolbar row.
			ClearButton.CSS.Box.MarginLeft = "auto";
			ClearButton.CSSUpdate ();
			ClearButton.JS.OnClick += Clear_OnClick;

			var panal = new OzGPC_List ();
			panal.Orientation = OzListItemType.Horizontal;
			panal.CSS.Box.Width = "100%";
			panal.CSS.Box.Padding = "5px";
			panal.CSS.Background.ColorStr = "#eceefb";
			panal.CSS.Border.Bottom = "1px solid #cad5fe";
			panal.CSSUpdate ();
			panal.Add(CSelector);
			panal.Add(ClearButton);

			return panal;
		}
        private void Clear_OnClick(object sender, OzAjaxUpdateArgs e)
        {
			// Returns quietly when no bot is selected, or when no conversation exists yet.
			// Otherwise only its message list is cleared, and the conversation itself stays in the
			// manager.
			OzC chatbot = CSelector.Value;
			if (chatbot == null) return;
			
			string myUserId = e.Request.Session.UserID;
			OzFriend me = OzFriend.CreateFromC(OzConnectionManager.Instance[myUserId]);
			OzFriend your = OzFriend.CreateFromC(chatbot);
			// The lookup key is built from both participants: the session user's own connection
			// entry and the selected bot.
			string id = OzConversation.CreateID(new OzFriend[] { me, your }); ;
			var conv = OzConversationManagerLocal.Instance[id];
			if (conv == null) return;

			conv.Messages.Clear();
        }

		private void CSelector_OnInputValueChanged (object sender, OzAjaxUpdateArgs_WithItemT<OzC> e)
		{
			// A new chat window is built for the newly selected bot, and the container is
			// refreshed so that it shows the new window.
			chatWindow.Content = selectChatWindow ();
			chatWindow.Refresh ();
		}

		private OzGPC selectChatWindow()
		{
			OzC contact = CSelector.Value;
			// A null Value means no bot is selected, so the splash page with the add links is
			// shown instead of a chat.
			if (contact == null) return createNoChatbotPage();
			return new OzGPC_SessionContainer<OzGPC_ChatForCH> (OzSessionType.User, contact) ;
		}


		private OzGPC createNoChatbotPage()
		{
			var container = new OzGPC_List ();
			container.CSS.Box.Height = "100%";
			container.CSS.Box.Width = "100%";
			container.CSSUpdate ();

			var panal = new OzGPC_List ();
			panal.ItemDistance = "20px";
			panal.CSS.Box.MarginTop = "auto";
			panal.CSS.Box.MarginBottom = "auto";
			panal.CSS.Box.MarginLeft = "auto";
			panal.CSS.Box.MarginRight = "auto";
			panal.CSSUpdate ();

			var image = new OzGPC_Image ("OzIcon_social_media/023-brainstorming.svg");
			image.CSS.Box.Height = "40%";
			image.CSS.Box.MarginLeft = "auto";
			image.CSS.Box.MarginRight = "auto";
			image.CSSUpdate ();
			panal.Add (image);

			var caption = new OzGPC_Label("<b><span style='color:red'>OZEKI</span> AI</b>", OzGPC_Label.ContentMode.Html);
			caption.CSS.Text.FontSize = "48px";
			caption.CSS.Text.TextAlign = TextAlign.Center;
			caption.CSS.Box.MarginLeft = "auto";
			caption.CSS.Box.MarginRight = "auto";
			caption.CSSUpdate ();
			panal.Add (caption);

			var addModelLabel = new OzGPC_Button ("Add new AI model...");
			addModelLabel.Class = "OzBlueControlButton OzControlButton";
			var addModel = new OzGPC_Hyperlink ("?a=AIModels", addModelLabel, OzTargetPage._self);

			var addBotLabel = new OzGPC_Button ("Add new Chat bot...");
			addBotLabel.Class = "OzGreenControlButton OzControlButton";
			var addBot = new OzGPC_Hyperlink ("?a=AIBots", addBotLabel, OzTargetPage._self);

			var addPanal = new OzGPC_List();
			addPanal.ItemDistance = "10px";
			addPanal.Orientation = OzListItemType.Horizontal;
			addPanal.CSS.Box.MarginLeft = "auto";
			addPanal.CSS.Box.MarginRight = "auto";
			addPanal.CSSUpdate ();


			addPanal.Add (addModel);
			addPanal.Add (addBot);
			panal.Add (addPanal);
			container.Add (panal);

			return container;
		}



		private OzGPC createChatBots()
		{
			return new OzGPC_AI_ChatBotList();
		}

		private OzGPC createModels()
		{
			return new OzGPC_AIGateway_ModelList();
		}
	}
    /// <summary>
    /// Chat control whose only change is a 100% height, so the chat fills the chat window
    /// container.
    /// </summary>
    internal class OzGPC_ChatForCH : OzGPC_ChatForC
    {
		public OzGPC_ChatForCH(OzC c) : base(c)
		{
			CSS.Box.Height = "100%";
			CSSUpdate ();
		}
	}
}
