namespace Ozeki
{
    /// <summary>
    /// A component that shows one other component, which can be swapped at any time.
    /// </summary>
    [OzA_Model(typeof(OzGPC_Container_Model), "Container")]
    public class OzGPC_Container : OzGPC
    {
        public new OzGPC_Container_Model Model => base.Model as OzGPC_Container_Model;

        public OzGPC_Container()
        {
        }

        public OzGPC_Container(OzGPC content)
        {
            Content = content;
        }

        /// <summary>
        /// A container that shows a text.
        /// </summary>
        public OzGPC_Container(string text) : this(new OzGPC_Label(text))
        {
        }

        /// <summary>
        /// The component shown; the old one is not disposed when replaced.
        /// </summary>
        public virtual OzGPC Content
        {
            get { return Model?.Content; }
            set
            {
                if (Model == null)
                    return;
                Model.Content = value;
                if (value != null && value.Owner == null)
                    value.Owner = this;
            }
        }

        /// <summary>
        /// The element's tag name, div by default.
        /// </summary>
        public string TagName
        {
            get { return Model?.Tag; }
            set { if (Model != null) Model.Tag = value; }
        }

        /// <summary>
        /// Shows another component and sends the change to the browsers.
        /// </summary>
        public void Change(OzGPC content)
        {
            Content = content;
            Refresh();
        }

        /// <summary>
        /// Disposes the content and leaves the container empty.
        /// </summary>
        protected virtual void DisposeContent()
        {
            OzGPC content = Content;
            if (Model != null)
                Model.Content = null;
            content?.Dispose();
        }

        public void ContentDisposed()
        {
            DisposeContent();
        }

        public override string ToString()
        {
            return Content == null ? base.ToString() : Content.ToString();
        }
    }
}
