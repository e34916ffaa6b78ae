/*
 * Builds a hidden emoji picker panel. The panel holds a container with an automatic smile replace
 * checkbox row followed by a fixed set of emoji labels, then an arrow element. The picker's script
 * and stylesheet are added to the page head. Each label's click calls the client function
 * AppendEmoji with the label's ID, the target textarea's ID and the emoji icon's ID. The panel
 * takes the icon, the checkbox and its container into its own Dispose.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_EmojiSelectorDialog : OzGPC_List
    {
        private OzGPC_CheckBox _checkboxsmile;
        private string _textAreaID;
        private OzGPC_Image _emojiIcon;
        private OzGPC_List _emojiContainer;

        /// <summary>
        /// Extends the base head elements so the page also loads EmojiSelector.js and
        /// EmojiSelector.css.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_Script("EmojiSelector.js"));
            headElements.Add(new OzHtmlHead_CSS("EmojiSelector.css"));
            return headElements;
        }

        /// <summary>
        /// Leaves every field null and adds no items; Dispose copes with that because it
        /// null-checks each field.
        /// </summary>
        public OzGPC_EmojiSelectorDialog()
        { }

        public OzGPC_EmojiSelectorDialog(string textareaID, OzGPC_Image emojiIcon, OzGPC_CheckBox checkboxsmile)
        {
            ItemDistance = "0";
            // The panel starts with display set to none.
            CSS.Box.Display = BoxDisplay.None;
            CSSUpdate();
            _emojiContainer = new OzGPC_List { ItemDistance = "0" };
            _emojiContainer.AddClass("EmojiContainer");
            AddClass("EmojiSelector");
            _checkboxsmile = checkboxsmile;
            _textAreaID = textareaID;
            _emojiIcon = emojiIcon;
            // Must run after the three fields are set: each label embeds the textarea and icon IDs
            // in its click script, and the checkbox row adds _checkboxsmile.
            FillEmojiSelector();

            OzGPC_Container arrowContainer = new OzGPC_Container();
            arrowContainer.AddClass("EmojiSelectorArrow");
            // The emoji container is added first and the arrow element after it.
            AddItems(_emojiContainer, arrowContainer);
        }

        private OzGPC_Label CreateEmojiLabel(string value)
        {
            OzGPC_Label emojiLabel = new OzGPC_Label(value);
            emojiLabel.Class = "EmojiItem";
            // The click script slot is initialized before its function is assigned on the next
            // line.
            emojiLabel.JS.Script.InitScript(OzScriptType.OnClick, null);
            // The three IDs are placed inside single-quoted JavaScript string arguments to
            // AppendEmoji.
            emojiLabel.JS.Script.OnClick.Function = new OzJSFunction($"AppendEmoji('{emojiLabel.ID}', '{_textAreaID}', '{_emojiIcon.ID}');");
            return emojiLabel;
        }

        private void AddEmojiToSelector(string unicode)
        {
            // The code point string, in the form "U+XXXXX", is looked up through
            // OzEmoji.GetEmojiByUnicode, and the result becomes the label text.
            _emojiContainer.Add(CreateEmojiLabel(OzEmoji.GetEmojiByUnicode(unicode)));
        }

        private void AddCheckSmileReplace()
        {
            OzGPC_List checkSmileContainer = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            checkSmileContainer.CSS.Box.MarginLeft = "5px";
            checkSmileContainer.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;
            checkSmileContainer.CSSUpdate();
            checkSmileContainer.Add(_checkboxsmile);
            checkSmileContainer.Add(new OzGPC_Label("Automatic smile replace"));
            _emojiContainer.Add(checkSmileContainer);
        }

        private void FillEmojiSelector()
        {
            // Called first, so the checkbox row sits above the emoji labels in the container.
            AddCheckSmileReplace();

            AddEmojiToSelector("U+1F642");
            AddEmojiToSelector("U+1F603");
            AddEmojiToSelector("U+1F609");
            AddEmojiToSelector("U+1F617");
            AddEmojiToSelector("U+1F61B");
            AddEmojiToSelector("U+1F60A");
            AddEmojiToSelector("U+1F62E");
            AddEmojiToSelector("U+1F602");
            AddEmojiToSelector("U+1F618");
            AddEmojiToSelector("U+1F608");
            AddEmojiToSelector("U+1F615");
            AddEmojiToSelector("U+1F61E");
            AddEmojiToSelector("U+1F622");
            AddEmojiToSelector("U+1F611");
            AddEmojiToSelector("U+1F620");
            AddEmojiToSelector("U+1F613");
            AddEmojiToSelector("U+1F62D");
            AddEmojiToSelector("U+1F631");
            AddEmojiToSelector("U+1F635");
            AddEmojiToSelector("U+1F634");
        }

        /// <summary>
        /// Uses a double-checked IsDisposed test under SYNC. It disposes the icon and checkbox
        /// handed in by the caller, so the caller must not use them after the dialog is disposed.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) {
                return;
            }
            lock (SYNC) {
                if (IsDisposed) {
                    return;
                }
                if (_emojiIcon != null) {
                    _emojiIcon.Dispose();
                    _emojiIcon = null;
                }
                if (_checkboxsmile != null) {
                    _checkboxsmile.Dispose();
                    _checkboxsmile = null;
                }
                if (_emojiContainer != null) {
                    _emojiContainer.Dispose();
                    _emojiContainer = null;
                }
                base.Dispose();
            }
        }
    }
}
