using System;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// One cell of a grid row: the value of one listed property with its list attribute. Type is the
    /// component that shows the value (null shows it as encoded text); it and Width start from the
    /// attribute.
    /// </summary>
    public class OzGridCell
    {
        public OzA_List ListAttribute { get; private set; }

        public object Value { get; set; }

        public PropertyInfo Info { get; set; }

        public Type Type { get; set; }

        public string Width { get; set; }

        public OzGridCell(OzA_List listAttribute, object value)
        {
            ListAttribute = listAttribute;
            Value = value;
            Type = listAttribute?.Type;
            Width = listAttribute?.Width;
        }

        public override string ToString()
        {
            return Value?.ToString() ?? string.Empty;
        }
    }
}
