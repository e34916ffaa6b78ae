/*
 * Wraps one inner element as a table header cell. The element is kept in the model's Content, and
 * the model sets its Tag to th. SetHead swaps in a new element and disposes the old one, and
 * Dispose releases the element through the same private helper.
 */
namespace Ozeki
{
    /// <summary>
    /// Table cells that are headers
    /// </summary>
    [OzA_Model(typeof(OzGPC_TableColumnHeader_Model), "TableColumnHeader")]
    public class OzGPC_TableColumnHeader : OzGPC, IName
    {
        public OzGPC_TableColumnHeader_Model Model { get { return base.Model as OzGPC_TableColumnHeader_Model; } }

        public string Name { get; set; }

        /// <summary>
        /// Innerelement of the header.
        /// </summary>
        public OzGPC Element { get => Model.Content; set => Model.Content = value; }
   
        public OzGPC_TableColumnHeader(string name) : base()
        {
            Element = null;
            Name = name;
        }
        /// <summary>
        /// Chains to the name constructor, so a header built from an element has an empty Name. The
        /// element is then set through SetHead, which skips null.
        /// </summary>
        public OzGPC_TableColumnHeader(OzGPC header) : this("")
        {
            SetHead(header);
        }

        /// <summary>
        /// Sets the header's content.
        /// </summary>
        /// <param name="header"></param>
        public virtual void SetHead(OzGPC header)
        {
            // A null header leaves the current element in place rather than clearing it. The old
            // element is disposed before it is replaced, so a caller must not keep using it.
            if (header == null) return;
            ElementDispose();
            Element = header;
        }

        private void ElementDispose()
        {
            if (Element == null)
            {
                return;
            }
            Element.Dispose();
            Element = null;
        }

        #region IDisposable Support 
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                // Checked again inside the lock so that two concurrent Dispose calls do not both
                // release the element.
                if (IsDisposed) return;
                ElementDispose();
                base.Dispose();
            }
        }
        #endregion IDisposable Support 
    }

    public class OzGPC_TableColumnHeader_Model : OzGPC_Container_Model
    {
        public OzGPC_TableColumnHeader_Model() : base()
        {
            Tag = "th";
        }
    }

}
