/*
 * Exposes CSS box-model, positioning, sizing, visibility and flexbox rules as typed properties
 * over a CSSGenerator, in the same shape as BasicUIProperties. Each property maps to one
 * hyphenated CSS name: getters read through CSS.GetProperty and setters write through CSS.Add, so
 * all state lives in the generator. Enum-typed properties convert with OzA_NiceTypeName; Display
 * substitutes a fallback when the lookup gives null, and AlignContent reads through the base
 * helper GetEnumValue. RemoveCSS deletes one rule selected by BoxPropertiesEnum, and several enum
 * values lead to the same CSS name.
 */
namespace Ozeki
{
    public class BoxProperties : CSSProperties<BoxPropertiesEnum>
    {
        /// <summary>
        /// Holds no fields: the generator is handed to the base class, and every property below
        /// goes through CSS.
        /// </summary>
        public BoxProperties(CSSGenerator css) : base(css) { }

        #region Properties

        /// <summary>
        /// Offsets and sizes such as bottom, left, right, top, height and width are plain strings
        /// stored as written, so the unit is part of the value. For example, Bottom = "10px" stores
        /// the text 10px under "bottom".
        /// </summary>
        public string Bottom
        {
            get { return CSS.GetProperty("bottom"); }
            set { CSS.Add("bottom", value); }
        }

        /// <summary>
        /// The margin shorthand and the four side properties use distinct names in the generator.
        /// This class does not split or merge them, and each setter touches only its own name.
        /// </summary>
        public string Margin
        {
            get { return CSS.GetProperty("margin"); }
            set { CSS.Add("margin", value); }
        }

        public string MarginTop
        {
            get { return CSS.GetProperty("margin-top"); }
            set { CSS.Add("margin-top", value); }
        }

        public string MarginBottom
        {
            get { return CSS.GetProperty("margin-bottom"); }
            set { CSS.Add("margin-bottom", value); }
        }

        public string MarginLeft
        {
            get { return CSS.GetProperty("margin-left"); }
            set { CSS.Add("margin-left", value); }
        }

        public string MarginRight
        {
            get { return CSS.GetProperty("margin-right"); }
            set { CSS.Add("margin-right", value); }
        }

        public BoxClear? Clear
        {
            // The lookup result is cast to the nullable BoxClear, so a missing rule reads back as
            // null instead of a default value the way Display does.
            get { return (BoxClear?)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxClear), CSS.GetProperty("clear")); }
            set { CSS.Add("clear", OzA_NiceTypeName.Get(value)); }
        }

        /// <summary>
        /// Clip is kept as free text, so whatever clip syntax the caller builds is stored without
        /// checks.
        /// </summary>
        public string Clip
        {
            get { return CSS.GetProperty("clip"); }
            set { CSS.Add("clip", value); }
        }


        /// <summary>
        /// The getter never yields null. When GetEnumFromAttributeName returns null for the stored
        /// "display" text, BoxDisplay.Block is returned instead, so an absent rule and an explicit
        /// block value read back the same.
        /// </summary>
        public BoxDisplay? Display
        {
            get { var val = OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxDisplay), CSS.GetProperty("display"));
                return (val == null) ? BoxDisplay.Block : (BoxDisplay)val; }
            set { CSS.Add("display", OzA_NiceTypeName.Get(value)); }
        }

        /// <summary>
        /// Float and the enum getters below follow the BasicUIProperties pattern: the lookup result
        /// is cast to the non-nullable enum, which is then widened to the nullable property type.
        /// </summary>
        public BoxFloat? Float
        {
            get { return (BoxFloat)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxFloat), CSS.GetProperty("float")); }
            set { CSS.Add("float", OzA_NiceTypeName.Get(value)); }
        }

        public string Height
        {
            get { return CSS.GetProperty("height"); }
            set { CSS.Add("height", value); }
        }

        public string Left
        {
            get { return CSS.GetProperty("left"); }
            set { CSS.Add("left", value); }
        }

        /// <summary>
        /// Overflow, OverflowX and OverflowY share the BoxOverflow enum but write to three separate
        /// names, so the shorthand and the per-axis values are set independently.
        /// </summary>
        public BoxOverflow? Overflow
        {
            get { return (BoxOverflow)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxOverflow), CSS.GetProperty("overflow")); }
            set { CSS.Add("overflow", OzA_NiceTypeName.Get(value)); }
        }

        public BoxOverflow? OverflowX
        {
            get { return (BoxOverflow)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxOverflow), CSS.GetProperty("overflow-x")); }
            set { CSS.Add("overflow-x", OzA_NiceTypeName.Get(value)); }
        }

        public BoxOverflow? OverflowY
        {
            get { return (BoxOverflow)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxOverflow), CSS.GetProperty("overflow-y")); }
            set { CSS.Add("overflow-y", OzA_NiceTypeName.Get(value)); }
        }

        public string Padding
        {
            get { return CSS.GetProperty("padding"); }
            set { CSS.Add("padding", value); }
        }

        public string PaddingBottom
        {
            get { return CSS.GetProperty("padding-bottom"); }
            set { CSS.Add("padding-bottom", value); }
        }

        public string PaddingLeft
        {
            get { return CSS.GetProperty("padding-left"); }
            set { CSS.Add("padding-left", value); }
        }

        public string PaddingRight
        {
            get { return CSS.GetProperty("padding-right"); }
            set { CSS.Add("padding-right", value); }
        }

        public string PaddingTop
        {
            get { return CSS.GetProperty("padding-top"); }
            set { CSS.Add("padding-top", value); }
        }

        /// <summary>
        /// Position is stored only as the "position" entry. Top, Right, Bottom and Left are
        /// separate string entries, and nothing here ties them to it.
        /// </summary>
        public BoxPosition? Position
        {
            get { return (BoxPosition)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxPosition), CSS.GetProperty("position")); }
            set { CSS.Add("position", OzA_NiceTypeName.Get(value)); }
        }

        public string Right
        {
            get { return CSS.GetProperty("right"); }
            set { CSS.Add("right", value); }
        }

        public string Top
        {
            get { return CSS.GetProperty("top"); }
            set { CSS.Add("top", value); }
        }

        public BoxUserSelect? UserSelect
        {
            get { return (BoxUserSelect)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxUserSelect), CSS.GetProperty("user-select")); }
            set { CSS.Add("user-select", OzA_NiceTypeName.Get(value)); }
        }

        public BoxVisibility? Visibility
        {
            get { return (BoxVisibility)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxVisibility), CSS.GetProperty("visibility")); }
            set { CSS.Add("visibility", OzA_NiceTypeName.Get(value)); }
        }

        public string Width
        { 
            get { return CSS.GetProperty("width"); }
            set { CSS.Add("width", value); }
        }

        public BoxVerticalAlign? VerticalAlign
        {
            get { return (BoxVerticalAlign)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxVerticalAlign), CSS.GetProperty("vertical-align")); }
            set { CSS.Add("vertical-align", OzA_NiceTypeName.Get(value)); }
        }

        /// <summary>
        /// z-index is a string rather than a number, so values such as "auto" or "10" go in as
        /// text.
        /// </summary>
        public string ZIndex
        {
            get { return CSS.GetProperty("z-index"); }
            set { CSS.Add("z-index", value); }
        }

        /// <summary>
        /// Reads through the base class's generic GetEnumValue, with the enum as a type argument,
        /// instead of the inline lookup used by the other enum getters. The setter works the same
        /// way as its neighbours.
        /// </summary>
        public BoxAlignContent? AlignContent
        {
            get { return GetEnumValue<BoxAlignContent>("align-content"); }
            set { CSS.Add("align-content", OzA_NiceTypeName.Get(value)); }
        }

        /// <summary>
        /// AlignItems and AlignSelf reuse the BoxAlignItems enum and differ only in the CSS name
        /// they read and write.
        /// </summary>
        public BoxAlignItems? AlignItems
        {
            get { return (BoxAlignItems)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxAlignItems), CSS.GetProperty("align-items")); }
            set { CSS.Add("align-items", OzA_NiceTypeName.Get(value)); }
        }

        public BoxAlignItems? AlignSelf
        {
            get { return (BoxAlignItems)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxAlignItems), CSS.GetProperty("align-self")); }
            set { CSS.Add("align-self", OzA_NiceTypeName.Get(value)); }
        }

        /// <summary>
        /// Flex and FlexFlow are shorthand strings stored alongside FlexBasis, FlexGrow,
        /// FlexShrink, FlexDirection and FlexWrap under their own names. None of these setters
        /// updates the others.
        /// </summary>
        public string Flex
        {
            get { return CSS.GetProperty("flex"); }
            set { CSS.Add("flex", value); }
        }

        public string FlexBasis
        {
            get { return CSS.GetProperty("flex-basis"); }
            set { CSS.Add("flex-basis", value); }
        }

        public BoxFlexDirection? FlexDirection
        {
            get { return (BoxFlexDirection)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxFlexDirection), CSS.GetProperty("flex-direction")); }
            set { CSS.Add("flex-direction", OzA_NiceTypeName.Get(value)); }
        }

        public string FlexFlow
        {
            get { return CSS.GetProperty("flex-flow"); }
            set { CSS.Add("flex-flow", value); }
        }

        /// <summary>
        /// Grow and shrink factors are kept as text, so the caller must format the number, e.g.
        /// FlexGrow = "1".
        /// </summary>
        public string FlexGrow
        {
            get { return CSS.GetProperty("flex-grow"); }
            set { CSS.Add("flex-grow", value); }
        }

        public string FlexShrink
        {
            get { return CSS.GetProperty("flex-shrink"); }
            set { CSS.Add("flex-shrink", value); }
        }

        public BoxFlexWrap? FlexWrap
        {
            get { return (BoxFlexWrap)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxFlexWrap), CSS.GetProperty("flex-wrap")); }
            set { CSS.Add("flex-wrap", OzA_NiceTypeName.Get(value)); }
        }

        public BoxJustifyContent? JustifyContent
        {
            get { return (BoxJustifyContent)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BoxJustifyContent), CSS.GetProperty("justify-content")); }
            set { CSS.Add("justify-content", OzA_NiceTypeName.Get(value)); }
        }

        /// <summary>
        /// Size limits are strings written verbatim, such as "100%" or "none".
        /// </summary>
        public string MaxHeight
        {
            get { return CSS.GetProperty("max-height"); }
            set { CSS.Add("max-height", value); }
        }

        public string MaxWidth
        {
            get { return CSS.GetProperty("max-width"); }
            set { CSS.Add("max-width", value); }
        }

        public string MinHeight
        {
            get { return CSS.GetProperty("min-height"); }
            set { CSS.Add("min-height", value); }
        }

        public string MinWidth
        {
            get { return CSS.GetProperty("min-width"); }
            set { CSS.Add("min-width", value); }
        }

        /// <summary>
        /// Order is a string, so an integer order has to be turned into text before assignment.
        /// </summary>
        public string Order
        {
            get { return CSS.GetProperty("order"); }
            set { CSS.Add("order", value); }
        }
        #endregion

        /// <summary>
        /// Deletes one CSS name through CSS.Remove, chosen by the enum value. With no default
        /// branch, a value that lacks a case does nothing. Several enum values lead to the same
        /// name, so the mapping is many-to-one rather than one per property.
        /// </summary>
        public override void RemoveCSS(BoxPropertiesEnum propertyName)
        {
            switch (propertyName)
            {
                case BoxPropertiesEnum.Bottom:
                    CSS.Remove("bottom");
                    break;

                case BoxPropertiesEnum.Clear:
                    CSS.Remove("clear");
                    break;

                case BoxPropertiesEnum.Clip:
                    CSS.Remove("clip");
                    break;

                // Display and BoxDisplay, further down, both remove "display". After either, the
                // Display getter falls back to BoxDisplay.Block if the lookup returns null for the
                // missing entry.
                case BoxPropertiesEnum.Display:
                    CSS.Remove("display");
                    break;

                case BoxPropertiesEnum.Float:
                    CSS.Remove("float");
                    break;

                case BoxPropertiesEnum.Height:
                    CSS.Remove("height");
                    break;

                case BoxPropertiesEnum.Left:
                    CSS.Remove("left");
                    break;

                case BoxPropertiesEnum.Overflow:
                    CSS.Remove("overflow");
                    break;

                case BoxPropertiesEnum.OverflowX:
                    CSS.Remove("overflow-x");
                    break;

                case BoxPropertiesEnum.OverflowY:
                    CSS.Remove("overflow-y");
                    break;

                case BoxPropertiesEnum.Margin:
                    CSS.Remove("margin");
                    break;

                case BoxPropertiesEnum.MarginBottom:
                    CSS.Remove("margin-bottom");
                    break;

                // Marginleft here and MarginLeft further down both remove "margin-left", so either
                // enum value clears what the MarginLeft property sets.
                case BoxPropertiesEnum.Marginleft:
                    CSS.Remove("margin-left");
                    break;

                case BoxPropertiesEnum.MarginRight:
                    CSS.Remove("margin-right");
                    break;

                case BoxPropertiesEnum.MarginTop:
                    CSS.Remove("margin-top");
                    break;

                // This case removes only the "margin" name; the four side entries each have their
                // own case.
                case BoxPropertiesEnum.Padding:
                    CSS.Remove("padding");
                    break;

                case BoxPropertiesEnum.PaddingBottom:
                    CSS.Remove("padding-bottom");
                    break;

                // Paddingleft is the enum value that clears "padding-left"; no other case in this
                // switch removes that name.
                case BoxPropertiesEnum.Paddingleft:
                    CSS.Remove("padding-left");
                    break;

                case BoxPropertiesEnum.PaddingRight:
                    CSS.Remove("padding-right");
                    break;

                case BoxPropertiesEnum.PaddingTop:
                    CSS.Remove("padding-top");
                    break;

                case BoxPropertiesEnum.Position:
                    CSS.Remove("position");
                    break;

                case BoxPropertiesEnum.Right:
                    CSS.Remove("right");
                    break;

                case BoxPropertiesEnum.Top:
                    CSS.Remove("top");
                    break;

                case BoxPropertiesEnum.UserSelect:
                    CSS.Remove("user-select");
                    break;

                case BoxPropertiesEnum.Visibility:
                    CSS.Remove("visibility");
                    break;

                case BoxPropertiesEnum.Width:
                    CSS.Remove("width");
                    break;

                case BoxPropertiesEnum.VerticalAlign:
                    CSS.Remove("vertical-align");
                    break;

                // Zindex is the enum value that clears the "z-index" entry set by the ZIndex
                // property.
                case BoxPropertiesEnum.Zindex:
                    CSS.Remove("z-index");
                    break;


                case BoxPropertiesEnum.AlignContent:
                    CSS.Remove("align-content");
                    break;

                case BoxPropertiesEnum.AlignItems:
                    CSS.Remove("align-items");
                    break;

                case BoxPropertiesEnum.AlignSelf:
                    CSS.Remove("align-self");
                    break;

                // Second path to the "display" name, matching the Display case above.
                case BoxPropertiesEnum.BoxDisplay:
                    CSS.Remove("display");
                    break;

                case BoxPropertiesEnum.Flex:
                    CSS.Remove("flex");
                    break;

                case BoxPropertiesEnum.FlexBasis:
                    CSS.Remove("flex-basis");
                    break;

                case BoxPropertiesEnum.FlexDirection:
                    CSS.Remove("flex-direction");
                    break;

                case BoxPropertiesEnum.FlexFlow:
                    CSS.Remove("flex-flow");
                    break;

                case BoxPropertiesEnum.FlexGrow:
                    CSS.Remove("flex-grow");
                    break;

                case BoxPropertiesEnum.FlexShrink:
                    CSS.Remove("flex-shrink");
                    break;

                case BoxPropertiesEnum.FlexWrap:
                    CSS.Remove("flex-wrap");
                    break;


                case BoxPropertiesEnum.JustifyContent:
                    CSS.Remove("justify-content");
                    break;

                // Second path to "margin-left", matching the Marginleft case above.
                case BoxPropertiesEnum.MarginLeft:
                    CSS.Remove("margin-left");
                    break;

                case BoxPropertiesEnum.MaxWidth:
                    CSS.Remove("max-width");
                    break;

                case BoxPropertiesEnum.MaxHeight:
                    CSS.Remove("max-height");
                    break;

                case BoxPropertiesEnum.MinHeight:
                    CSS.Remove("min-height");
                    break;

                case BoxPropertiesEnum.MinWidth:
                    CSS.Remove("min-width");
                    break;

                // Removes the "order" entry written by the Order string property.
                case BoxPropertiesEnum.Order:
                    CSS.Remove("order");
                    break;
            }
        }
    }
}
