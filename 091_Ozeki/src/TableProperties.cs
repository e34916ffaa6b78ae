/*
 * Maps the table-layout CSS keys of a shared CSSGenerator to typed properties. BorderSpacing
 * carries raw text. The other four convert between enum members and attribute-name text through
 * value.Get() and OzA_NiceTypeName.GetEnumFromAttributeName.
 */
using System.Collections.Generic;


namespace Ozeki
{
    public class TableProperties : CSSProperties<TablePropertiesEnum>
    {
        public TableProperties(CSSGenerator css) : base(css) { }

        /// <summary>
        /// Writes the same "border-collapse" key as OzBorderProperties.BorderCollapse, but through
        /// TableBorderCollapse. On one generator the two properties therefore address a single key
        /// with different enum types.
        /// </summary>
        public TableBorderCollapse? BorderCollapse
        {
            // The unboxing cast makes the getter yield an enum member rather than null.
            get { return (TableBorderCollapse)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TableBorderCollapse), CSS.GetProperty("border-collapse")); }
            set { CSS.Add("border-collapse", value.Get()); }
        }

        public string BorderSpacing
        {
            // Spacing text such as "2px" or "2px 4px" for horizontal and vertical gaps is stored
            // unchanged.
            get { return CSS.GetProperty("border-spacing"); }
            set { CSS.Add("border-spacing", value); }
        }

        public TableCaptionSide? CaptionSide
        {
            get { return (TableCaptionSide)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TableCaptionSide), CSS.GetProperty("caption-side")); }
            set { CSS.Add("caption-side", value.Get()); }
        }

        public TableEmptyCells? EmptyCells
        {
            get { return (TableEmptyCells)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TableEmptyCells), CSS.GetProperty("empty-cells")); }
            set { CSS.Add("empty-cells", value.Get()); }
        }

        public TableLayout? TableLayout
        {
            get { return (TableLayout)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TableLayout), CSS.GetProperty("table-layout")); }
            set { CSS.Add("table-layout", value.Get()); }
        }

        /// <summary>
        /// Handles all five properties this class exposes, one key each; an unlisted member is a
        /// no-op.
        /// </summary>
        public override void RemoveCSS(TablePropertiesEnum propertyName)
        {
            switch (propertyName)
            {
                case TablePropertiesEnum.BorderCollapse:
                    CSS.Remove("border-collapse");
                    break;
                case TablePropertiesEnum.BorderSpacing:
                    CSS.Remove("border-spacing");
                    break;
                case TablePropertiesEnum.CaptionSide:
                    CSS.Remove("caption-side");
                    break;
                case TablePropertiesEnum.EmptyCells:
                    CSS.Remove("empty-cells");
                    break;
                case TablePropertiesEnum.TableLayout:
                    CSS.Remove("table-layout");
                    break;
            }
        }
    }
}
