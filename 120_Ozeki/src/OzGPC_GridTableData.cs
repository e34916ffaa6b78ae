/*
 * Wraps one grid cell in a table data control. The content is either an existing control or a
 * control created from an OzGridCell's value and its list attribute settings. Title keeps the
 * header text as a ready-made data-title attribute, which the model writes into the td tag.
 */
using System;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_GridTableData_Model), "GridTableData")]
    public class OzGPC_GridTableData : OzGPC_TableData
    {
        protected OzGPC_GridTableData_Model Model => base.Model as OzGPC_GridTableData_Model;

        public OzGridCell Cell { get; private set; }
        /// <summary>
        /// The getter returns the whole attribute text, not the plain header. Setting "Name" stores
        /// data-title='Name', and null or empty stores an empty string.
        /// </summary>
        public string Title
        {
            get => Model.Title;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Model.Title = "data-title='" + value + "'";
                    return;
                }

                Model.Title = string.Empty;
            }
        }

        public OzGPC_GridTableData(string header, OzGPC ozgpc)
        {
            Cell = null;
            base.Element = ozgpc;
            Title = header;
        }

        /// <summary>
        /// Builds the cell from its attribute. Collapse None adds MobileTD, and a CSSStyle string
        /// is parsed into the CSS. The element depends on the value: null gives no element; with no
        /// Type, an existing control is used as is and any other value becomes HTML-encoded raw
        /// text; with a Type, that type is created from the value and the init parameters.
        /// </summary>
        public OzGPC_GridTableData(OzGridCell cell)
        {
            Cell = cell;
            Title = Cell.ListAttribute.Name;

            if (Cell.ListAttribute.Collapse == OzA_List.OzCollapse.None)
            {
                AddClass("MobileTD");
            }

            if (!string.IsNullOrEmpty(Cell.ListAttribute.CSSStyle))
            {
                CSS.IsImportant = null;
                CSS.BuildCSSFromString(Cell.ListAttribute.CSSStyle);
                CSSUpdate();
            }

            if (cell.Value == null)
            {
                base.Element = null;
                return;
            }

            if (Cell.Type == null)
            {
                if (cell.Value is OzGPC ozgpc)
                {
                    base.Element = ozgpc;
                    return;
                }

                string val = System.Net.WebUtility.HtmlEncode(cell.Value?.ToString());
                base.Element = OzGPC.Create(typeof(OzGPC_HtmlRaw), val, cell.ListAttribute.InitParameters);
            }
            else
            {
                base.Element = OzGPC.Create(Cell.Type, cell.Value, cell.ListAttribute.InitParameters);
            }
        }

        /// <summary>
        /// Checks IsDisposed before and again after taking SYNC. It disposes the wrapped element,
        /// drops the cell reference, and then lets the base class finish.
        /// </summary>
        public override void Dispose()
        {
            if (base.IsDisposed) return;

            lock (SYNC)
            {
                if (base.IsDisposed) return;

                if (Model != null && base.Element != null)
                    OzGPC.DisposeAndNull(base.Element);

                if (Cell != null) Cell = null;

                base.Dispose();
            }
        }
    }
}
