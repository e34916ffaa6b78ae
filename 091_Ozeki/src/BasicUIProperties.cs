
/*
 * Exposes a set of CSS user-interface rules (box-sizing, cursor, keyboard navigation, outline,
 * pointer-events, resize, text-overflow, content) as typed properties over a shared CSSGenerator.
 * Each getter reads the stored text for one hyphenated CSS name through CSS.GetProperty, and each
 * setter writes through CSS.Add under that same name, so the generator holds all the state.
 * Enum-typed properties convert between enum values and text with OzA_NiceTypeName. The color
 * property goes through OzColorTranslator, and string properties pass text unchanged. RemoveCSS
 * deletes one rule, chosen by a BasicUIPropertiesEnum value.
 */
namespace Ozeki
{
    public class BasicUIProperties : CSSProperties<BasicUIPropertiesEnum>
    {
        /// <summary>
        /// Keeps no state of its own: the generator goes to the base class, and every property
        /// below reads and writes through CSS.
        /// </summary>
        public BasicUIProperties(CSSGenerator css) : base(css) { }

        #region Properties

        /// <summary>
        /// The setter passes the enum to OzA_NiceTypeName.Get and stores the result under
        /// "box-sizing". The getter hands the stored text and the enum type to
        /// GetEnumFromAttributeName and casts the answer back. Cursor, OutlineStyle, PointerEvents,
        /// Resize and TextOverflow use the same round trip with their own enum types and names.
        /// </summary>
        public BasicUIBoxSizing? BoxSizing
        {
            get { return (BasicUIBoxSizing)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BasicUIBoxSizing), CSS.GetProperty("box-sizing")); }
            set { CSS.Add("box-sizing", OzA_NiceTypeName.Get(value)); }
        }


        /// <summary>
        /// Plain string properties like this one and the nav-* group store the caller's text as
        /// given, with no parsing or checks, so a value such as "none" reaches the generator
        /// exactly as written.
        /// </summary>
        public string Content
        { 
            get { return CSS.GetProperty("content"); }
            set { CSS.Add("content", value); }
        }


        public BasicUICursor? Cursor
        {
            get { return (BasicUICursor)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BasicUICursor), CSS.GetProperty("cursor")); }
            set { CSS.Add("cursor", OzA_NiceTypeName.Get(value)); }
        }


        public string NavDown
        { 
            get { return CSS.GetProperty("nav-down"); }
            set { CSS.Add("nav-down", value); }
        }


        public string NavIndex
        { 
            get { return CSS.GetProperty("nav-index"); }
            set { CSS.Add("nav-index", value); }
        }


        public string NavLeft
        { 
            get { return CSS.GetProperty("nav-left"); }
            set { CSS.Add("nav-left", value); }
        }


        public string NavRight
        { 
            get { return CSS.GetProperty("nav-right"); }
            set { CSS.Add("nav-right", value); }
        }


        public string NavUp
        { 
            get { return CSS.GetProperty("nav-up"); }
            set { CSS.Add("nav-up", value); }
        }


        /// <summary>
        /// The outline shorthand and its color, offset, style and width parts are read and written
        /// under separate names. This class does nothing to keep them consistent with each other.
        /// </summary>
        public string Outline
        { 
            get { return CSS.GetProperty("outline"); }
            set { CSS.Add("outline", value); }
        }


        /// <summary>
        /// Shares the "outline-color" entry with OutlineColorStr. The setter turns the OzColor into
        /// HTML color text with OzColorTranslator.ToHtml. The getter parses whatever text is stored
        /// with FromHtml, including text written through OutlineColorStr.
        /// </summary>
        public OzColor OutlineColor
        {
            get { return OzColorTranslator.FromHtml(CSS.GetProperty("outline-color")); }
            set { CSS.Add("outline-color", OzColorTranslator.ToHtml(value)); }
        }


        /// <summary>
        /// Raw-text view of the same entry that OutlineColor converts, so a write here changes what
        /// OutlineColor reads back.
        /// </summary>
        public string OutlineColorStr
        { 
            get { return CSS.GetProperty("outline-color"); }
            set { CSS.Add("outline-color", value); }
        }


        public string OutlineOffset
        { 
            get { return CSS.GetProperty("outline-offset"); }
            set { CSS.Add("outline-offset", value); }
        }


        public BasicUIOutlineStyle? OutlineStyle
        {
            get { return (BasicUIOutlineStyle)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BasicUIOutlineStyle), CSS.GetProperty("outline-style")); }
            set { CSS.Add("outline-style", OzA_NiceTypeName.Get(value)); }
        }


        public string OutlineWidth
        { 
            get { return CSS.GetProperty("outline-width"); }
            set { CSS.Add("outline-width", value); }
        }

        /// <summary>
        /// Unlike its neighbours, this property is declared with the non-nullable
        /// BasicUIPointerEvents type, so callers cannot assign null to it.
        /// </summary>
        public BasicUIPointerEvents PointerEvents
        {
            get { return (BasicUIPointerEvents)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BasicUIPointerEvents), CSS.GetProperty("pointer-events")); }
            set { CSS.Add("pointer-events", OzA_NiceTypeName.Get(value)); }
        }


        public BasicUIResize? Resize
        {
            get { return (BasicUIResize)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BasicUIResize), CSS.GetProperty("resize")); }
            set { CSS.Add("resize", OzA_NiceTypeName.Get(value)); }
        }


        public BasicUITextOverflow? TextOverflow
        {
            get { return (BasicUITextOverflow)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BasicUITextOverflow), CSS.GetProperty("text-overflow")); }
            set { CSS.Add("text-overflow", OzA_NiceTypeName.Get(value)); }
        }

        #endregion

        /// <summary>
        /// Deletes the one CSS name that matches the given enum value through CSS.Remove. The
        /// switch has no default, so a value with no case leaves the generator unchanged.
        /// </summary>
        public override void RemoveCSS(BasicUIPropertiesEnum propertyName)
        {
            switch (propertyName)
            {
                case BasicUIPropertiesEnum.BoxSizing:
                    CSS.Remove("box-sizing");
                    break;


                case BasicUIPropertiesEnum.Content:
                    CSS.Remove("content");
                    break;


                case BasicUIPropertiesEnum.Cursor:
                    CSS.Remove("cursor");
                    break;


                case BasicUIPropertiesEnum.NavDown:
                    CSS.Remove("nav-down");
                    break;


                case BasicUIPropertiesEnum.NavIndex:
                    CSS.Remove("nav-index");
                    break;


                case BasicUIPropertiesEnum.NavLeft:
                    CSS.Remove("nav-left");
                    break;


                case BasicUIPropertiesEnum.NavRight:
                    CSS.Remove("nav-right");
                    break;


                case BasicUIPropertiesEnum.NavUp:
                    CSS.Remove("nav-up");
                    break;



                case BasicUIPropertiesEnum.Outline:
                    CSS.Remove("outline");
                    break;


                // Removes the shared "outline-color" entry, which clears what both OutlineColor
                // and OutlineColorStr read.
                case BasicUIPropertiesEnum.OutlineColor:
                    CSS.Remove("outline-color");
                    break;


                case BasicUIPropertiesEnum.OutlineOffset:
                    CSS.Remove("outline-offset");
                    break;


                case BasicUIPropertiesEnum.OutlineStyle:
                    CSS.Remove("outline-style");
                    break;


                case BasicUIPropertiesEnum.OutlineWidth:
                    CSS.Remove("outline-width");
                    break;



                case BasicUIPropertiesEnum.PointerEvents:
                    CSS.Remove("pointer-events");
                    break;


                case BasicUIPropertiesEnum.Resize:
                    CSS.Remove("resize");
                    break;


                case BasicUIPropertiesEnum.TextOverflow:
                    CSS.Remove("text-overflow");
                    break;

            }
        }
    }
}
