/*
 * Builds the home page: a left-right split with a chat area on the left and, on the right, a
 * top-bottom split holding the model list and the chat bot list. The chat area is a toolbar with a
 * chat bot selector and a Clear button, above a container. selectChatWindow fills that container
 * from the selector value: a chat view for the chosen bot, or a welcome page with links to add
 * models and chat bots. The layout is built on the first IndexB call, not in the constructor, and
 * a change of selection swaps the container content.
 */
using System.Linq;

namespace Ozeki
{
    public class Page_AI_Home : OzGPC_List
    {

        private OzGPC createChatBots()
        {
            return new OzGPC_ChatBotList();
        }

        OzGPC_ComboBox4ItemManager<OzC> CSelector;
        OzGPC_Container chatWindow;
        OzGPC_Button ClearButton;

        private OzGPC createModels() 
        {
            return new OzGPC_ModelList();
        }

        private OzGPC createChatdialog()
        {
            OzGPC_List ret = new OzGPC_List();
            ret.Orientation = OzListItemType.Vertical;
            ret.CSS.Box.Width = "100%";
            ret.CSS.Box.Height = "100%";
            ret.CSSUpdate();
            // The toolbar is created before the chat window container because selectChatWindow
            // reads CSelector, which createChatSelectorToolbar assigns.
            ret.Add(createChatSelectorToolbar());
            ret.Add(createChatWindowContainer());
            return ret;
        }

        private OzGPC createChatWindowContainer()
        {
            chatWindow = new OzGPC_Container();
            chatWindow.CSS.Box.Width = "100%";
            chatWindow.CSS.Box.Height = "100%";
            chatWindow.CSSUpdate();
            chatWindow.Content = selectChatWindow();
            return chatWindow;
        }

        private OzGPC createChatSelectorToolbar()
        {
            // Lists the connection manager items that pass the OzC_ChatBot test.
            CSelector = new OzGPC_ComboBox4ItemManager<OzC>(
                OzConnectionManager.Instance,
                x => x is OzC_ChatBot,
                "",
                "- Please select a chat bot -"
                );
            // Index 1 is set only when at least one chat bot exists; with none, the selection is
            // left as is and selectChatWindow shows the welcome page.
            if (OzConnectionManager.Instance.Select().Where(x => x is OzC_ChatBot).Length > 0)
            {
                
                CSelector.SelectedIndex = 1;
            }

            CSelector.OnInputValueChanged += CSelector_OnInputValueChanged;
            CSelector.CSS.Text.FontSize = "24px";
            CSelector.CSSUpdate();

            ClearButton = new OzGPC_Button("Clear");
            ClearButton.Class = "OzOrangeControlButton OzControlButton";
            // The auto left margin pushes the Clear button to the far end of the horizontal
            // toolbar.
            ClearButton.CSS.Box.MarginLeft = "auto";
            ClearButton.CSSUpdate();
            ClearButton.JS.OnClick += Clear_OnClick;

            OzGPC_List ret = new OzGPC_List();
            ret.Orientation = OzListItemType.Horizontal;
            ret.CSS.Box.Width = "100%";
            ret.CSS.Box.Padding = "5px";
            ret.CSS.Background.ColorStr = "#8090ff";
            ret.CSSUpdate();
            ret.Add(CSelector);
            ret.Add(ClearButton);
            return ret;
        }

        private void Clear_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzC chatbot = CSelector.Value;

            if (chatbot == null) { return; }
            // Get the current conversation with this chatbot and clear it!

            string myid = e.Request.Session.UserID;
            OzFriend me = OzFriend.CreateFromC(OzConnectionManager.Instance[myid]);
            OzFriend otherone = OzFriend.CreateFromC(chatbot);

            // The conversation ID is derived from the current session user and the selected bot,
            // so Clear empties only that user's conversation with that bot. It does nothing if no
            // bot is selected or no such conversation is stored.
            string convid = OzConversation.CreateID(me, otherone);
            OzConversation conversation = OzConversationManagerLocal.Instance[convid];
            if (conversation == null) { return; }
            conversation.Messages.Clear();
        }

        private void CSelector_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<OzC> e)
        {
            // Builds new content for the container on every selection change and refreshes the
            // container to show it.
            chatWindow.Content = selectChatWindow();
            chatWindow.Refresh();
        }

        private OzGPC selectChatWindow()
        {
            OzC chatbot = CSelector.Value;

            if ( chatbot== null) 
            {
                
                return createNoChatbotPage();
            }

            // The chat view is wrapped in a public session container that receives the selected
            // bot as its constructor argument.
            return new OzGPC_SessionContainer<OzGPC_ChatForCH>(OzSessionType.Public, new object[] { chatbot });
        }
       

        ///<summary>
        ///  Creates the page who is displayed when there is no chatbot to displayed at the chatwindow.
        ///</summary>
        private OzGPC createNoChatbotPage()
        {
            OzGPC_List ret = new OzGPC_List();
            ret.CSS.Box.Height = "100%";
            ret.CSS.Box.Width = "100%";
            ret.CSSUpdate();

            OzGPC_List content = new OzGPC_List();
            
            content.ItemDistance = "20px";
            content.CSS.Box.MarginTop = "auto";
            content.CSS.Box.MarginBottom = "auto";
            content.CSS.Box.MarginLeft = "auto";
            content.CSS.Box.MarginRight = "auto";
            content.CSSUpdate();

            OzGPC_Label nochatlabel1 = new OzGPC_Label("Welcome to<br><b><span style='color:red'>OZEKI</span> AI Studio</b>");
            nochatlabel1.CSS.Text.FontSize = "48px";
            nochatlabel1.CSS.Text.TextAlign = TextAlign.Center;
            nochatlabel1.CSS.Box.MarginLeft = "auto";
            nochatlabel1.CSS.Box.MarginRight = "auto";
            nochatlabel1.CSSUpdate();
            content.Add(nochatlabel1);

            OzGPC_Image weclomeimage = new OzGPC_Image("OzIcon_social_media/023-brainstorming.svg");
            weclomeimage.CSS.Box.Height = "60%";
            weclomeimage.CSS.Box.MarginLeft = "auto";
            weclomeimage.CSS.Box.MarginRight = "auto";
            weclomeimage.CSSUpdate();
            content.Add(weclomeimage);


            OzGPC_Button modelbutton = new OzGPC_Button("Add new AI model...");

            modelbutton.Class = "OzBlueControlButton OzControlButton";

            // These links target the sitemap pages "Models" and "Chat bots" by name, so they
            // depend on the names registered in CreateGuiPages.
            OzGPC_Hyperlink addconnectionlink = new OzGPC_Hyperlink("?a=Models", modelbutton);
            OzGPC_Button chatbotbutton = new OzGPC_Button("Add new Chat bot...");

            chatbotbutton.Class = "OzGreenControlButton OzControlButton";

            OzGPC_Hyperlink addchatbotlink = new OzGPC_Hyperlink("?a=Chat bots", chatbotbutton);
            OzGPC_List buttons = new OzGPC_List();
            buttons.ItemDistance = "10px";
            buttons.Orientation = OzListItemType.Horizontal;
            buttons.CSS.Box.MarginLeft = "auto";
            buttons.CSS.Box.MarginRight = "auto";
            buttons.CSSUpdate();
            buttons.Add(addconnectionlink);
            buttons.Add(addchatbotlink);
            content.Add(buttons);
            ret.Add(content);
            return ret;
        }

		public Page_AI_Home()
		{
            this.CSS.Box.Display = BoxDisplay.Block;
            this.CSS.Box.Flex = "1";
            this.CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();
        }

        bool _created = false;

        private void CreateHomePage()
        {
            OzGPC_SplitContainer_TopBottom rightSplitcontainer = new OzGPC_SplitContainer_TopBottom();
            rightSplitcontainer.Top = createModels();
            rightSplitcontainer.Bottom = createChatBots();
            rightSplitcontainer.Splitter.SetRangesInPixels(350,-1);

            OzGPC_SplitContainer_LeftRight splitcontainer = new OzGPC_SplitContainer_LeftRight();
            splitcontainer.Splitter.SetRangesInPixels(-1,350);
            splitcontainer.Left = createChatdialog();
            splitcontainer.Right = rightSplitcontainer;
            this.Add(splitcontainer);
        }

        public override void IndexB(OzHttpRequestParams r)
		{
            // The _created flag makes the layout get built only once; without it, every request
            // would add another split container to this list.
            if (_created == false) { CreateHomePage(); _created = true; }
            base.IndexB(r);
		}


    }

    /// <summary>
    /// Chat view for one OzC that differs from its base only by filling the full height of its
    /// container.
    /// </summary>
    class OzGPC_ChatForCH : OzGPC_ChatForC
    {
        public OzGPC_ChatForCH(OzC c) : base(c)
        {
            CSS.Box.Height = "100%";
            CSSUpdate();
        }
    }
}
