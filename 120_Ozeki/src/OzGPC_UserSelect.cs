/*
 * Shows one saved account as a vertical list of icon, user name label, note label and a blue
 * button. The Icon, Username and Usernote setters go through swap. swap puts the new component in
 * the old one's place, or removes the old one when the new value is null, and then disposes the
 * old one. ToString returns the user name label's text.
 */
namespace Ozeki
{
    /// <summary>
    /// One account on the saved-users screen: icon, user name, a note and the button that
    /// selects it.
    /// </summary>
    public class OzGPC_UserSelect : OzGPC_List
    {
        private OzGPC _icon;
        private OzGPC _username;
        private OzGPC _usernote;

        public OzGPC_Button Button { get; private set; }

        /// <summary>
        /// Where the button opens its page.
        /// </summary>
        public OzTargetPage Target { get; set; }

        public OzGPC_UserSelect(string username, string note, string buttonText, string icon, OzTargetPage target)
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "6px";
            AddClass("UserSelect");
            Target = target;

            _icon = new OzGPC_Image(icon);
            _username = new OzGPC_Label(username);
            _username.AddClass("UserSelectName");
            _usernote = new OzGPC_Label(note);
            _usernote.AddClass("UserSelectNote");
            Button = new OzGPC_Button(buttonText);
            Button.Class = OzGPC_Button.BlueControlButton;

            Add(_icon);
            Add(_username);
            Add(_usernote);
            Add(Button);
        }

        public OzGPC Icon
        {
            get { return _icon; }
            set { _icon = swap(_icon, value); }
        }

        public OzGPC Username
        {
            get { return _username; }
            set { _username = swap(_username, value); }
        }

        public OzGPC Usernote
        {
            get { return _usernote; }
            set { _usernote = swap(_usernote, value); }
        }

        private OzGPC swap(OzGPC oldItem, OzGPC newItem)
        {
            // Setting the same component again returns early, so a component still in use is not
            // disposed.
            if (oldItem == newItem)
                return newItem;
            if (oldItem != null && newItem != null)
                Replace(oldItem, newItem);
            else if (oldItem != null)
                Remove(oldItem, false);
            // The old component is disposed after it leaves the list, so callers must not reuse
            // it.
            oldItem?.Dispose();
            return newItem;
        }

        public override string ToString()
        {
            // Returns an empty string when the label has no text.
            return OzGPC_Label.GetLabelTextOfGPC(_username) ?? "";
        }
    }
}
