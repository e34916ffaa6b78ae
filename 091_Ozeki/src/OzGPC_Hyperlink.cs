namespace Ozeki
{
    /// <summary>
    /// A link showing a text or a component.
    /// </summary>
    [OzA_Model(typeof(OzGPC_Hyperlink_Model), "Hyperlink")]
    public class OzGPC_Hyperlink : OzGPC_Container
    {
        public new OzGPC_Hyperlink_Model Model => base.Model as OzGPC_Hyperlink_Model;

        public OzGPC_Hyperlink() : this("")
        {
        }

        public OzGPC_Hyperlink(string href)
        {
            Href = href;
            Class = "Hyperlink";
        }

        public OzGPC_Hyperlink(string href, string text) : this(href, new OzGPC_Label(text))
        {
        }

        public OzGPC_Hyperlink(string href, OzGPC content) : this(href)
        {
            Content = content;
        }

        public OzGPC_Hyperlink(string href, string text, bool download) : this(href, text)
        {
            Download = download;
        }

        public OzGPC_Hyperlink(string href, string text, OzTargetPage target) : this(href, text)
        {
            Target = target;
        }

        public OzGPC_Hyperlink(string href, OzGPC content, OzTargetPage target) : this(href, content)
        {
            Target = target;
        }

        /// <summary>
        /// Sets the link of a hyperlink built without one: its address, what it shows and where it
        /// opens.
        /// </summary>
        protected void Init(string href, OzGPC content, OzTargetPage target)
        {
            Href = href;
            Content = content;
            Target = target;
        }

        public string Href
        {
            get { return Model?.Href; }
            set { if (Model != null) Model.Href = value; }
        }

        private OzTargetPage? _target;

        /// <summary>
        /// Where the link opens; unset opens in the same page.
        /// </summary>
        public OzTargetPage Target
        {
            get { return _target ?? OzTargetPage._self; }
            set
            {
                _target = value;
                if (Model != null)
                    Model.Target = value.ToString();
            }
        }

        public bool Download
        {
            get { return Model != null && Model.Download; }
            set { if (Model != null) Model.Download = value; }
        }

        /// <summary>
        /// The text of the link when it shows a label.
        /// </summary>
        public string Text
        {
            get { return (Content as OzGPC_Label)?.Text ?? OzGPC_Label.GetLabelTextOfGPC(Content); }
            set
            {
                if (Content is OzGPC_Label label)
                    label.Text = value;
                else
                    Content = new OzGPC_Label(value);
            }
        }

        public override string ToString()
        {
            return Text ?? Href ?? "";
        }
    }
}
