/*
 * Renders one wall message as a sender label above a chat balloon, with optional emoji
 * substitution in the balloon text. The constructor builds both parts and styles them. It aligns
 * the whole item to the right when the arrow points right. RefreshBallon and SetSizeOfMessages
 * later restyle the item in place. On the first ReplaceWithEmoji call, emoji names found in the
 * text are swapped for HTML, and the name-to-HTML pairs are kept in _messagereplace so that Update
 * can reapply them or turn the HTML back into names; both directions act only when the balloon
 * content is a label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_DisplayMessage : OzGPC_List
    {
        public OzGPC_Label Header;
        public OzGPC_ChatBalloon ChatBalloon;
        public OzWallSmsMessage Sms;
        /// <summary>
        /// Maps each escaped emoji name to the HTML that replaced it. It stays null until a
        /// ReplaceWithEmoji run reaches the lookup branch, and from then on only these pairs are
        /// used in either direction.
        /// </summary>
        Dictionary<string, string> _messagereplace;

        /// <summary>
        /// Adds the balloon header script, the style for the emoji img tags built in
        /// ReplaceWithEmoji, and the animation script to the base head elements.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_Script("ChatBalloonHeader.js"));
            list.Add(new OzHtmlHead_CSS("DisplayMessageImageTag.css"));
            list.Add(new OzHtmlHead_Script("DisplayMessage_Animation.js"));
            return list;
        }


        public OzGPC_DisplayMessage(OzWallSmsMessage sms, string messageText, OzGPC_ChatBalloon.ArrowDirection direction = OzGPC_ChatBalloon.ArrowDirection.Left, bool usingemoji = false)
        {
            ItemDistance = "3px";
            AddClass("noSelect");

            ChatBalloon = new OzGPC_ChatBalloon(direction, messageText);
            ChatBalloon.CSS.Box.Width = "100%";
            ChatBalloon.CSS.Box.Display = BoxDisplay.Block;
            // Flex "1 0 0" with border-box sizing lets the balloon grow into the remaining width
            // without its padding pushing it past 100%.
            ChatBalloon.CSS.Box.Flex = "1 0 0";
            ChatBalloon.CSS.Basic.BoxSizing = BasicUIBoxSizing.BorderBox;
            ChatBalloon.CSSUpdate();

            ChatBalloon.Content.CSS.Box.Width = "100%";
            ChatBalloon.Content.CSSUpdate();
            // Substitution runs on the label text that the balloon was just created with.
            if (usingemoji)
            {
                ReplaceWithEmoji();
            }

            Sms = sms;
            Header = new OzGPC_Label(sms.From);
            Header.CSS.Box.MarginLeft = "10px";
            Header.CSS.Text.FontWeight = OzFontWeight.Bold;
            Header.CSSUpdate();

            // Only a right arrow changes alignment here; a left arrow keeps the default self
            // alignment, whereas RefreshBallon sets both directions explicitly.
            if (direction == OzGPC_ChatBalloon.ArrowDirection.Right)
            {
                CSS.Box.AlignSelf = BoxAlignItems.Flex_End;
                CSSUpdate();
            }

            AddItems(Header, ChatBalloon);
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }

        /// <summary>
        /// Reverses the substitution by replacing each stored HTML value with its emoji name, then
        /// refreshes the label. It changes nothing if no pairs have been stored yet.
        /// </summary>
        void EmojiReplaceWithText()
        {
            OzGPC_Label label = null;
            if (ChatBalloon.Content is OzGPC_Label)
            {
                label = ChatBalloon.Content as OzGPC_Label;
            }
            if (label == null)
            {
                return;
            }
            var text = label.Text;
            if (_messagereplace != null)
            {
                foreach (var kvp in _messagereplace)
                {
                    var key = kvp.Key;
                    text = text.Replace(kvp.Value, key);
                }
            }
            label.Text = text;
            label.Refresh();
        }

        /// <summary>
        /// Switches the balloon text between emoji and name form. Any exception from either path is
        /// swallowed, and because the label text is only assigned at the end, a failed run leaves
        /// the text as it was.
        /// </summary>
        public void Update(bool usingemoji)
        {
            try
            {
                if (usingemoji)
                {
                    ReplaceWithEmoji();
                }
                else
                {
                    EmojiReplaceWithText();
                }
            }
            catch { }
        }

        void ReplaceWithEmoji()
        {
            // Trial messages are never converted.
            if (Sms != null && Sms.IsTrial)
            {
                return;
            }
            OzGPC_Label label = null;
            if (ChatBalloon.Content is OzGPC_Label)
            {
                label = ChatBalloon.Content as OzGPC_Label;
            }
            if (label == null)
            {
                return;
            }
            var text = label.Text;
            // Later calls reuse the stored pairs, so the emoji lookup below runs at most once per
            // instance.
            if (_messagereplace != null)
            {
                foreach (var kvp in _messagereplace)
                {
                    text = text.Replace(kvp.Key, kvp.Value);
                }
            }
            else
            {

                _messagereplace = new Dictionary<string, string>();

                var emojiQuery = OzEmojiManager.Instance.Select();
                // Longest names come first, so a name that is a prefix of another cannot consume
                // part of the longer one.
                var emojis = emojiQuery.Where(x => x is OzEmoji).Query().OrderBy(item => item.Name.Length).Reverse().ToList();
                List<OzEmoji> listofemojis = new List<OzEmoji>();
                foreach (OzEmoji emoji in emojis)
                {
                    // To pass the &emoji_something sequences to the web chat 
                    var emojiName = CyneTraStrings.HtmlTagSafe(emoji.Name);
                    // Only the all-lowercase and all-uppercase spellings are matched, and only
                    // emojis present in the text are recorded in _messagereplace.
                    if (text.Contains(emojiName.ToLower()) || text.Contains(emojiName.ToUpper()))
                    {
                        listofemojis.Add(emoji);
                    }
                }
                foreach (OzEmoji emoji in listofemojis)
                {
                    // To pass the &emoji_something sequences to the web chat 
                    var emojiName = CyneTraStrings.HtmlTagSafe(emoji.Name);
                    string image = string.Empty;
                    string imgFile;
                    // A file gives an img tag. Otherwise an "&#x" value is used as is, and a "U+"
                    // value gets its prefix swapped, e.g. "U+1F600" becomes "&#x1F600". Any other
                    // value leaves image empty, which removes the name from the text.
                    if (emoji.GetEmoji(out imgFile))
                    {
                        image = "<img src=\"" + imgFile + "\" class=\"DisplayMessageImageTag\" \\>";
                    }
                    else if (imgFile.StartsWith("&#x"))
                    {
                        image = imgFile;
                    }
                    else if (imgFile.StartsWith("U+"))
                    {
                        image = imgFile.Replace("U+", "&#x");
                    }

                    // Dictionary.Add throws if two emojis give the same escaped name.
                    _messagereplace.Add(emojiName, image);
                    // Change both upper and lowercase, but we need to escape &emoji from &emojiban to &emojiban&zwnj;
                    text = new StringBuilder(text)
                        .Replace(emojiName.ToLower(), image + "&zwnj;")
                        .Replace(emojiName.ToUpper(), image + "&zwnj;").ToString();
                }
            }
            label.Text = text;
            label.Refresh();
        }
        /// <summary>
        /// A direction other than Left or Right leaves the style and alignment unchanged, but CSS
        /// is still reapplied and the header visibility is still set.
        /// </summary>
        public void RefreshBallon(OzGPC_ChatBalloon.ArrowDirection direction, bool isHeaderVisible)
        {
            switch (direction)
            {
                case OzGPC_ChatBalloon.ArrowDirection.Left:
                    ChatBalloon.ChatStyle = OzGPC_ChatBalloon.ArrowDirection.Left;
                    CSS.Box.AlignSelf = BoxAlignItems.Flex_Start;
                    break;
                case OzGPC_ChatBalloon.ArrowDirection.Right:
                    ChatBalloon.ChatStyle = OzGPC_ChatBalloon.ArrowDirection.Right;
                    CSS.Box.AlignSelf = BoxAlignItems.Flex_End;
                    break;
            }
            CSSUpdate();
            if (!isHeaderVisible)
            {
                Header.Visibility = OzVisibility.Hidden;
                return;
            }
            Header.Visibility = OzVisibility.Visible;
        }

        public void SetSizeOfMessages(int numberOfSMS)
        {
            // Gives each message an equal flex-grow share; for example, 4 messages give "0.25 0
            // 0". The comma swap keeps the CSS valid under cultures that format decimals with a
            // comma.
            CSS.Box.Flex = (1.0 / numberOfSMS).ToString().Replace(',', '.') + " 0 0";
            CSSUpdate();
        }
    }
}
