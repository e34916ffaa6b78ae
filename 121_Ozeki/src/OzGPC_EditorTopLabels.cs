/*
 * Builds the header rows above the chat editor. Row one holds a link to the product domain and a
 * "Typing" indicator. Below it are an initially hidden label that scrolls the balloon list to the
 * bottom, and two font-size labels. Construction applies the account's saved font size through an
 * OnLoad script. Each font label runs a browser script on click and also triggers SetFontSize on
 * the server, which saves the size to the chat account.
 */
using System;

namespace Ozeki
{
    public class OzGPC_EditorTopLabels : OzGPC_List
    {
        #region Constructors
        /// <summary>
        /// _myself must be assigned before createFontSizeButtons runs, because setInitialFontSize
        /// looks up its chat account by ConnectionID.
        /// </summary>
        public OzGPC_EditorTopLabels(OzFriend myself, OzFriend friend)
        {
            _myself = myself;
            _friend = friend;

            this.Orientation = OzListItemType.Vertical;
            this.AddClass("ChatHeaderRow");
            OzGPC_List leftGroup = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            leftGroup.Add(createSmallRedOzekiLabel());
            leftGroup.Add(createTypingLabel());
            this.Add(leftGroup);
            this.Add(createScrollNewMessageLabel());
            this.Add(createFontSizeButtons());
        }
        #endregion Constructors

        #region OzGPC_Label generators
        /// <summary>
        /// The link opens in the same tab.
        /// </summary>
        private OzGPC createSmallRedOzekiLabel()
        {
            OzGPC_Hyperlink hl = new OzGPC_Hyperlink("http://" + Labeling.ProductDomain, "Ozeki")
            {
                Target = OzTargetPage._self
            };
            hl.AddClass("OzekiLink");
            return hl;
        }

        private OzGPC createTypingLabel()
        {
            OzGPC_List l = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            l.Add_Label("Typing");
            l.Add(new OzGPC_Image("OzChatMessage_Modify.svg"));
            l.AddClass("ChatTyping");
            return l;
        }

        /// <summary>
        /// The label starts with display none and has a fixed ID, so page scripts can address it.
        /// Clicking it calls ScrollBalloonListToBottom in the browser.
        /// </summary>
        private OzGPC createScrollNewMessageLabel()
        {
            this.ScrollForNewMessagesLabel = new OzGPC_Label("Scroll down to new messages");
            ScrollForNewMessagesLabel.ID = "ChatScrollIndicationLabelID";
            ScrollForNewMessagesLabel.AddClass("ChatNewMessagesFlag");
            ScrollForNewMessagesLabel.CSS.Box.Display = BoxDisplay.None;
            ScrollForNewMessagesLabel.CSSUpdate();
            ScrollForNewMessagesLabel.JS.Script.InitScript();
            ScrollForNewMessagesLabel.JS.Script.OnClick.Function = new OzJSFunction(
                "ScrollBalloonListToBottom();");
            return ScrollForNewMessagesLabel;
        }
        #endregion OzGPC_Label generators

        #region Properties
        public OzGPC_Label ScrollForNewMessagesLabel;
        #endregion Properties

        private OzFriend _myself;
        private OzFriend _friend;
        /// <summary>
        /// Holds the script fragment appended to OnLoad for the initial font size.
        /// </summary>
        private string _onload;
        private OzGPC_Label _fontDecrease;
        private OzGPC_Label _fontIncrease;

        #region Methods

        /// <summary>
        /// The font size labels are released here, then base.Dispose releases the rest.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                disposeFontSize();
                base.Dispose();
            }
        }

        /// <summary>
        /// setInitialFontSize runs first so the saved size reaches OnLoad. The larger "A" is added
        /// before the smaller one.
        /// </summary>
        private OzGPC createFontSizeButtons()
        {
            setInitialFontSize();
            createIncreaseFontLabel();
            createDecreaseFontLabel();
            OzGPC_List l = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px",
                CSS = { Box = { AlignItems = BoxAlignItems.Flex_End, MarginRight = "1em" } }
            };
            l.CSSUpdate();
            l.Add(_fontIncrease);
            l.Add(_fontDecrease);
            return l;
        }

        /// <summary>
        /// The smaller "A" (14px) runs DecreaseFontSize(this) in the browser. Its server click goes
        /// to SetFontSize, which expects a FontSize request parameter.
        /// </summary>
        private void createDecreaseFontLabel()
        {
            this._fontDecrease = new OzGPC_Label("A");
            this._fontDecrease.CSS.Text.FontSize = "14px";
            this._fontDecrease.CSSUpdate();
            this._fontDecrease.Class = "ChangeFontSize";
            this._fontDecrease.JS.Script.InitScript();
            this._fontDecrease.JS.Script.OnClick.Function = new OzJSFunction("DecreaseFontSize(this);");
            this._fontDecrease.JS.OnClick += SetFontSize;
        }

        /// <summary>
        /// The larger "A" (16px) runs IncreaseFontSize(this) in the browser and reports to
        /// SetFontSize like the decrease label.
        /// </summary>
        private void createIncreaseFontLabel()
        {
            this._fontIncrease = new OzGPC_Label("A");
            this._fontIncrease.CSS.Text.FontSize = "16px";
            this._fontIncrease.CSSUpdate();
            this._fontIncrease.Class = "ChangeFontSize";
            this._fontIncrease.JS.Script.InitScript();
            this._fontIncrease.JS.Script.OnClick.Function = new OzJSFunction("IncreaseFontSize(this);");
            this._fontIncrease.JS.OnClick += SetFontSize;
        }

        /// <summary>
        /// A stored size of 0 counts as unset and becomes 15 on the account object. For example, a
        /// saved 18 gives the fragment " SetFontSize(18);". When no account is found, no script is
        /// added.
        /// </summary>
        private void setInitialFontSize()
        {
            var chatAccount = OzChatAccountManager.Instance.FindChatAccount(_myself.ConnectionID);
            if (chatAccount == null)
            {
                return;
            }

            if (chatAccount.GuiFontSize == 0)
            {
                chatAccount.GuiFontSize = 15;
            }
            _onload = " SetFontSize(" + chatAccount.GuiFontSize.ToString() + ");";
            // Appended with +=, so any OnLoad script already set is kept. The leading space
            // separates the two scripts.
            this.OnLoad += _onload;
        }

        /// <summary>
        /// Ignores the click when the account, the FontSize parameter or a valid integer is
        /// missing. For example, FontSize=17 stores 17 and persists it through UpdateItem, while
        /// "17px" fails TryParse and changes nothing. No range check is done here.
        /// </summary>
        private void SetFontSize(Object sender, OzAjaxUpdateArgs e)
        {
            var chatAccount = OzChatAccountManager.Instance.FindChatAccount(_myself.ConnectionID);
            if (chatAccount == null)
            {
                return;
            }

            String fontSize;
            if (!e.RequestParameters.TryGetValue("FontSize", out fontSize))
            {
                return;
            }

            int value;
            if (!Int32.TryParse(fontSize, out value))
            {
                return;
            }

            chatAccount.GuiFontSize = value;
            OzChatAccountManager.Instance.UpdateItem(chatAccount);
        }

        /// <summary>
        /// Detaches SetFontSize from each label before disposing it, then nulls the fields so
        /// repeated calls do nothing.
        /// </summary>
        private void disposeFontSize()
        {
            if (_fontDecrease != null)
            {
                if (_fontDecrease.JS != null)
                {
                    _fontDecrease.JS.OnClick -= SetFontSize;
                }
                _fontDecrease.Dispose();
                _fontDecrease = null;
            }

            if (_fontIncrease != null)
            {
                if (_fontIncrease.JS != null)
                {
                    _fontIncrease.JS.OnClick -= SetFontSize;
                }
                _fontIncrease.Dispose();
                _fontIncrease = null;
            }
        }
        #endregion Methods

    }
}
