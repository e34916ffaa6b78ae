/*
 * Emoji picker trigger: a grey 25x25 icon at 70% opacity next to an emoji selector dialog bound to
 * the given text area and checkbox. The dialog is created after the icon because it takes the icon
 * as an argument. OnLoad then calls the client-side InitEmojiSelector with the text area, dialog
 * and icon IDs.
 */
namespace Ozeki {
    public class OzGPC_EmojiSelectorIcon : OzGPC_List {
        public OzGPC_EmojiSelectorIcon(string textareaID, OzGPC_CheckBox checkboxsmile) {
            Orientation = OzListItemType.Horizontal;

            OzGPC_Image emoji = new OzGPC_Image("input_emoji_icon_grey.png");
            emoji.CSS.Box.Width = "25px";
            emoji.CSS.Box.Height = "25px";
            emoji.CSS.Box.Margin = "auto";
            emoji.CSS.Color.Opacity = 0.7;
            emoji.CSSUpdate();

            OzGPC_EmojiSelectorDialog emojiSelectorDialog = new OzGPC_EmojiSelectorDialog(textareaID, emoji, checkboxsmile);

            AddItems(emoji, emojiSelectorDialog);

            OnLoad = "InitEmojiSelector('" + textareaID + "', '" + emojiSelectorDialog.ID + "', '" + emoji.ID +
                     "');";
        }
    }
}
