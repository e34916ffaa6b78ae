namespace Ozeki
{
    /// <summary>
    /// A titled frame around a component.
    /// </summary>
    [OzA_Model(typeof(OzGPC_GroupBox_Model), "GroupBox")]
    public class OzGPC_GroupBox : OzGPC_Container
    {
        /// <summary>
        /// How the group box shows: Normal, as a hint box (Info), collapsible (UpDown), or its
        /// content without the frame and title (AlwaysHidden: a form's GroupBoxHidden).
        /// </summary>
        public enum GroupBoxInfo
        {
            Normal,
            Info,
            UpDown,
            AlwaysHidden
        }

        public new OzGPC_GroupBox_Model Model => base.Model as OzGPC_GroupBox_Model;

        public OzGPC_GroupBox() : this((OzGPC_Label)null, null)
        {
        }

        public OzGPC_GroupBox(string title, OzGPC content) : this(new OzGPC_Label(title), content)
        {
        }

        public OzGPC_GroupBox(OzGPC_Label title, OzGPC content)
        {
            Class = "GroupBox";
            Title = title;
            Content = content;
        }

        public OzGPC_Label Title
        {
            get { return Model?.Title as OzGPC_Label; }
            set { if (Model != null) Model.Title = value; }
        }

        /// <summary>
        /// Shows the content of a collapsed group box.
        /// </summary>
        public void ShowContent()
        {
            if (Content == null)
                return;
            Content.Visibility = OzVisibility.Visible;
            Content.Refresh();
        }

        private GroupBoxInfo _info;

        public GroupBoxInfo Info
        {
            get { return _info; }
            set
            {
                RemoveClass("GroupBox" + _info);
                _info = value;
                if (value != GroupBoxInfo.Normal)
                    AddClass("GroupBox" + value);
            }
        }

        public override string ToString()
        {
            return Title?.Text ?? base.ToString();
        }
    }
}
