/*
 * A page that lists six ranges of Unicode emoji code points, each under a numbered title, showing
 * every character next to its "U+" code. CreateEmojiList passes each range as a pair of "U+"
 * strings. GenerateEmojis parses them into integers and walks the range inclusively. CreateItem
 * builds one character-and-code cell per code point.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Ozeki
{
    public class Page_EmojiList : OzGPC_List
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("EmojiList.css"));
            return list;
        }

        public Page_EmojiList() : base()
        {
            CSS.Box.Overflow = BoxOverflow.Auto;
            CSSUpdate();

            var title = new OzGPC_Label("Emoji list");
            title.Class += " TitleLabel";
            Add(title);

            CreateEmojiList();
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }


        void CreateEmojiList()
        {
            Add(GenerateEmojis("1. Emoticons", "U+1F600", "U+1F64F"));
            Add(GenerateEmojis("2. Transport and map symbols", "U+1F680", "U+1F6C5"));
            Add(GenerateEmojis("3. Food, nature and holidays", "U+1F32D", "U+1F393"));
            Add(GenerateEmojis("4. Hobbies and city", "U+1F3A0", "U+1F3F0"));
            Add(GenerateEmojis("5. Animals", "U+1F400", "U+1F43E"));
            Add(GenerateEmojis("6. Miscellaneous", "U+1F440", "U+1F531"));
        }

        OzGPC GenerateEmojis(string title, string from, string to)
        {
            OzGPC_List list = new OzGPC_List();
            list.CSS.Box.Flex = "1 0";
            list.CSSUpdate();

            OzGPC_Label titleLabel = new OzGPC_Label(title);
            titleLabel.CSS.Text.FontSize = "22px";
            titleLabel.CSS.Box.MarginTop = "10px";
            titleLabel.CSS.Box.MarginLeft = "5px";
            titleLabel.CSSUpdate();


            OzGPC_List emojis = new OzGPC_List();
            emojis.CSS.Box.Display = BoxDisplay.Flex;
            emojis.CSSUpdate();

            // Substring(2) drops the "U+" prefix and the rest is parsed as hex. For example,
            // "U+1F600" gives 128512 and "U+1F64F" gives 128591, so the first group holds 80
            // items.
            var point = from.Substring(2);
            var hex = int.Parse(point, NumberStyles.HexNumber);
            var hex2 = int.Parse(to.Substring(2), NumberStyles.HexNumber);
            for (int i = hex; i <= hex2; i++)
            {
                // These code points lie above U+FFFF, so ConvertFromUtf32 returns a two-char
                // surrogate pair. The code label is rebuilt in uppercase hex without padding,
                // matching the input format.
                var name = char.ConvertFromUtf32(i);
                emojis.Add(CreateItem(name, "U+" + i.ToString("X")));
            }

            list.AddItems(titleLabel, emojis);
            return list;
        }

        OzGPC CreateItem(string emoji, string unicode)
        {
            OzGPC_List list = new OzGPC_List();
            list.Class += " EmojiList";

            OzGPC_Label l_emoji = new OzGPC_Label(emoji);
            l_emoji.Class += " EmojiLabel";

            OzGPC_Label l_unicode = new OzGPC_Label(unicode);
            l_unicode.Class += " UnicodeLabel";

            list.AddItems(l_emoji, l_unicode);
            return list;
        }
    }
}
