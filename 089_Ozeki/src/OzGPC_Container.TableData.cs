/*
 * Renders one td table cell around a single inner element. The wrapper keeps the column and row
 * spans as numbers and writes each into the model as a ready attribute string. For example,
 * setting 2 stores colspan="2", which the model's GetHTML appends after the class; zero stores
 * null instead. Disposing the cell also disposes its element.
 */
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Table cel element that is not a header
    /// </summary>
    [OzA_Model(typeof(OzGPC_TableData_Model), "TableData")]
    public class OzGPC_TableData : OzGPC
    {
        protected OzGPC_TableData_Model Model { get { return base.Model as OzGPC_TableData_Model; } }

        public OzGPC Element { get => Model.Content; set => Model.Content = value; }

        public OzGPC_TableData() : base()
        {
            Element = null;
        }

        public OzGPC_TableData(OzGPC element) : base()
        {
            Element = element;
        }

        /// <summary>
        /// Propiety that tells how many cells the data element cell spans in width.
        /// </summary>
        public int Colspan
        {
            get
            {
                // An unset span reads as 0, the same value that clears the attribute, so reading
                // back after setting 0 or never setting it gives the same result.
                if (!_colspan.HasValue)
                {
                    return 0;
                }
                return (int)_colspan;
            }
            set
            {
                // The backing field keeps the number, while the model string is what gets
                // rendered. Setting 3 stores colspan="3", and setting 0 stores null in the model.
                // Any other value, negative included, is written as it is.
                _colspan = value;
                if (value == 0)
                {
                    Model.ColSpan = null;
                    return;
                }
                Model.ColSpan = $"colspan=\"{value}\"";
            }
        }
        private int? _colspan;
        private int? _rowspan;
        /// <summary>
        /// Propiety that tells how many cells the data element cell spans in height.
        /// </summary>
        public int Rowspan
        {
            get
            {
                if (!_rowspan.HasValue)
                {
                    return 0;
                }
                return (int)_rowspan;
            }
            set
            {
                // Works the same way as Colspan: 2 becomes rowspan="2" in the model, and 0 makes
                // the model value null.
                _rowspan = value;
                if (value == 0)
                {
                    Model.RowSpan = null;
                    return;
                }
                Model.RowSpan = $"rowspan=\"{value}\"";
            }
        }

        /// <summary>
        /// Vertical alignment of the cells horizontal line of the innerelements.
        /// </summary>
        /// <param name="align"></param>
        public void VerticalAlign(BoxVerticalAlign align)
        {
            // Writes into the cell's own CSS and then calls CSSUpdate so the changed box style is
            // applied.
            CSS.Box.VerticalAlign = align;
            CSSUpdate();
        }


        #region IDisposable Support 
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                // The element is disposed and then set to null, so later reads of Element see no
                // content.
                if (Element != null)
                {
                    Element.Dispose();
                    Element = null;
                }
                base.Dispose();
            }
        }
        #endregion IDisposable Support 
    }

    public class OzGPC_TableData_Model : OzGPC_Container_Model
    {

        public string ColSpan { get; set; }

        public string RowSpan { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            // The attributes are appended in a fixed order: Class, RowSpan, ColSpan, JS, CSS,
            // Enabled, Visibility and CustomData. The inner content follows, and the td is closed
            // last.
            sb.Append("<td id=\"").Append(ID).Append("\"");
            Append(sb, Class);
            Append(sb, RowSpan);
            Append(sb, ColSpan);
            Append(sb, JS);
            Append(sb, CSS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, CustomData);
            sb.Append(">");
            Append(sb, Content, req);
            sb.Append("</td>");
            return sb.ToString();
        }
    }
}
