/*
 * Builds a table row whose cells are all column headers. The cells live in the model's Data list,
 * which the model renders inside a tr element. The same list is given to IndexChildren, so
 * indexing sees the header cells. All string overloads of AddHead end in the overload that appends
 * one header and skips null. Dispose disposes every cell and drops the list.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_TableHeaderRow_Model), "TableRow")]
    public class OzGPC_TableHeaderRow : OzGPC_TableRow
    {
        public OzGPC_TableHeaderRow_Model Model { get { return base.Model as OzGPC_TableHeaderRow_Model; } }
 
        /// <summary>
        /// A table row containing only header cells.
        /// </summary>
        public OzGPC_TableHeaderRow() : this(new List<OzGPC_TableColumnHeader>()) { }

        /// <summary>
        /// A table row containing only the specified header cells.
        /// </summary>
        /// <param name="elements"></param>
        public OzGPC_TableHeaderRow(List<OzGPC_TableColumnHeader> elements) : base()
        {
            // The caller's list is stored by reference, not copied. Later changes to that list
            // show up in the row, and Dispose will dispose the list's cells and clear it.
            Model.Data = elements;
        }

        /// <summary>
        /// Adds the header to the row
        /// </summary>
        /// <param name="header"></param>
        public void AddHead(OzGPC_TableColumnHeader header)
        {
            if (header == null) return;
            Model.Data.Add(header);
        }

        /// <summary>
        /// Adds a new OzGPC_TableColumnHeaders to the row.
        /// </summary>
        /// <param name="labels"></param>
        public void AddHead(params string[] labels)
        {
            // A null array is ignored, just like a null header in the single-header overload.
            if (labels == null) return;
            foreach (var h in labels)
            {
                // Each string goes to the single-label overload, so AddHead("Name", "Age") adds
                // two header cells in that order.
                AddHead(h);
            }
        }
        /// <summary>
        /// Adds a new OzGPC_TableColumnHeaders to the row.
        /// </summary>
        /// <param name="label"></param>
        public void AddHead(string label)
        {
            // The label is wrapped in an OzGPC_HtmlRaw, and that in a new header cell whose Name
            // stays empty.
            AddHead(new OzGPC_TableColumnHeader(new OzGPC_HtmlRaw(label)));
        }

        #region IDisposable Support 
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                // The null check covers a row that was built with a null list.
                if (Model.Data != null)
                {
                    foreach (var d in Model.Data)
                    {
                        d.Dispose();
                    }
                    Model.Data.Clear();
                    Model.Data = null;
                }
                base.Dispose();
            }
        }
        #endregion IDisposable Support 
    }

    public class OzGPC_TableHeaderRow_Model : OzGPC_TableRow_Model
    {
        public List<OzGPC_TableColumnHeader> Data { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<tr id=\"").Append(ID).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, JS);
            sb.Append(">");
            // ToList hands the renderer a new list, so the cells are written from a snapshot of
            // Data.
            Append(sb, Data.ToList(), req);
            sb.Append("</tr>");
            return sb.ToString();
        }
        public override bool IndexChildren(System.Func<OzGPC, bool> function)
        {
            // Indexing walks the same Data list that GetHTML renders.
            return IndexChildren(Data, function);
        }
    }
}
