/*
 * Exposes the list-style shorthand and its image, position and type longhands as separate keys of
 * a shared CSSGenerator. Position and type are converted to and from enum members.
 */
using System.Collections.Generic;


namespace Ozeki
{
    public class ListProperties : CSSProperties<ListPropertiesEnum>
    {
        public ListProperties(CSSGenerator css) : base(css) { }

        /// <summary>
        /// The shorthand and each longhand are written to distinct keys; RemoveCSS(ListStyle)
        /// clears only the shorthand.
        /// </summary>
        public string ListStyle
        {
            get { return CSS.GetProperty("list-style"); }
            set { CSS.Add("list-style", value); }
        }

        public string ListStyleImage
        {
            get { return CSS.GetProperty("list-style-image"); }
            set { CSS.Add("list-style-image", value); }
        }

        /// <summary>
        /// The getter unboxes GetEnumFromAttributeName's result to the non-nullable enum, so it
        /// does not yield null on its own; the setter stores value.Get().
        /// </summary>
        public ListStylePosition? ListStylePosition
        {
            get { return (ListStylePosition)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(ListStylePosition), CSS.GetProperty("list-style-position")); }
            set { CSS.Add("list-style-position", value.Get()); }
        }

        public ListStyleType? ListStyleType
        {
            get { return (ListStyleType)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(ListStyleType), CSS.GetProperty("list-style-type")); }
            set { CSS.Add("list-style-type", value.Get()); }
        }

        public override void RemoveCSS(ListPropertiesEnum propertyName)
        {
            switch (propertyName)
            {
                case ListPropertiesEnum.ListStyle:
                    CSS.Remove("list-style");
                    break;
                case ListPropertiesEnum.ListStyleImage:
                    CSS.Remove("list-style-image");
                    break;
                // The enum member spelled ListStylePostion is the one that clears
                // list-style-position.
                case ListPropertiesEnum.ListStylePostion:
                    CSS.Remove("list-style-position");
                    break;
                case ListPropertiesEnum.ListStyleType:
                    CSS.Remove("list-style-type");
                    break;
            }
        }
    }
}
