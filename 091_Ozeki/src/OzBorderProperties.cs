/*
 * Gives typed access to the border and box-shadow keys of a shared CSSGenerator. Text properties
 * pass their value through, and OzColor properties convert with OzColorTranslator.ToHtml and
 * FromHtml. Style, collapse and image-repeat properties turn enum members into text with
 * value.Get() and read them back through OzA_NiceTypeName.GetEnumFromAttributeName. Several
 * properties address the same key, such as BorderBottom and Bottom or BottomColor and
 * BottomColorStr. RemoveCSS clears such a key once for all the names that share it.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzBorderProperties : CSSProperties<BorderPropertiesEnum>
    {
        public OzBorderProperties(CSSGenerator css) : base(css) { }

        /// <summary>
        /// "border" is the full shorthand. It is a key distinct from the side and longhand keys
        /// below, and RemoveCSS(Border) touches only it.
        /// </summary>
        public string Border
        {
            set { CSS.Add("border", value); }
            get { return CSS.GetProperty("border"); }
        }

        /// <summary>
        /// Stores value.Get() under "border-collapse", the key that TableProperties.BorderCollapse
        /// also uses with its own enum type. The getter unboxes to OzBorderCollapse, so it does not
        /// return null itself.
        /// </summary>
        public OzBorderCollapse? BorderCollapse
        {
            set { CSS.Add("border-collapse", value.Get()); }
            get { return (OzBorderCollapse)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(OzBorderCollapse), CSS.GetProperty("border-collapse")); }
        }

        /// <summary>
        /// Addresses the "border-top" key, the same one as Top further down.
        /// </summary>
        public string BorderTop
        {
            set { CSS.Add("border-top", value); }
            get { return CSS.GetProperty("border-top"); }
        }

        /// <summary>
        /// Shares "border-bottom" with Bottom; RemoveCSS(Bottom) clears it for both.
        /// </summary>
        public string BorderBottom
        {
            set { CSS.Add("border-bottom", value); }
            get { return CSS.GetProperty("border-bottom"); }
        }

        /// <summary>
        /// Shares "border-left" with Left; RemoveCSS(Left) clears it for both.
        /// </summary>
        public string BorderLeft
        {
            get { return CSS.GetProperty("border-left"); }
            set { CSS.Add("border-left", value); }
        }

        /// <summary>
        /// Shares "border-right" with Right; RemoveCSS(Right) clears it for both.
        /// </summary>
        public string BorderRight
        {
            get { return CSS.GetProperty("border-right"); }
            set { CSS.Add("border-right", value); }
        }

        /// <summary>
        /// Second accessor for the "border-bottom" key behind BorderBottom, and the name the enum
        /// member Bottom uses for removal.
        /// </summary>
        public string Bottom
        {
            get { return CSS.GetProperty("border-bottom"); }
            set { CSS.Add("border-bottom", value); }
        }

        /// <summary>
        /// Converts through OzColorTranslator.ToHtml on write and FromHtml on read. BottomColorStr
        /// reads and writes the same key without conversion.
        /// </summary>
        public OzColor BottomColor
        {
            set { CSS.Add("border-bottom-color", OzColorTranslator.ToHtml(value)); }
            get { return OzColorTranslator.FromHtml(CSS.GetProperty("border-bottom-color")); }
        }

        /// <summary>
        /// Raw-text counterpart of BottomColor, cleared together with it by RemoveCSS(BottomColor).
        /// </summary>
        public string BottomColorStr
        {
            set { CSS.Add("border-bottom-color", value); }
            get { return CSS.GetProperty("border-bottom-color"); }
        }

        /// <summary>
        /// Corner radius text is passed through unchanged, e.g. "4px", or "4px 8px" for separate
        /// horizontal and vertical radii.
        /// </summary>
        public string BottomLeftRadius
        {
            get { return CSS.GetProperty("border-bottom-left-radius"); }
            set { CSS.Add("border-bottom-left-radius", value); }
        }

        public string BottomRightRadius
        {
            set { CSS.Add("border-bottom-right-radius", value); }
            get { return CSS.GetProperty("border-bottom-right-radius"); }
        }

        /// <summary>
        /// Enum-typed like Style, but only for the bottom edge. value.Get() supplies the text, and
        /// the getter unboxes to OzBorderStyle, so it does not yield null by itself.
        /// </summary>
        public OzBorderStyle? BorderBottomStyle
        {
            set { CSS.Add("border-bottom-style", value.Get()); }
            get { return (OzBorderStyle)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(OzBorderStyle), CSS.GetProperty("border-bottom-style")); }
        }

        /// <summary>
        /// Width text such as "thin" or "2px" is stored unchanged; no unit is added.
        /// </summary>
        public string BottomWidth
        {
            set { CSS.Add("border-bottom-width", value); }
            get { return CSS.GetProperty("border-bottom-width"); }
        }

        /// <summary>
        /// Sets every edge color at once through the "border-color" shorthand key; the per-edge
        /// color properties write their own separate keys.
        /// </summary>
        public OzColor Color
        {
            set { CSS.Add("border-color", OzColorTranslator.ToHtml(value)); }
            get { return OzColorTranslator.FromHtml(CSS.GetProperty("border-color")); }
        }

        /// <summary>
        /// Raw-text form of Color over the same "border-color" key. It allows values like "red
        /// blue" for the vertical and horizontal edges, which a single OzColor cannot express.
        /// </summary>
        public string ColorStr
        {
            set { CSS.Add("border-color", value); }
            get { return CSS.GetProperty("border-color"); }
        }

        /// <summary>
        /// "border-image" shorthand. Its source, slice, width, outset and repeat parts below are
        /// separate keys, and RemoveCSS clears each one independently.
        /// </summary>
        public string Image
        {
            set { CSS.Add("border-image", value); }
            get { return CSS.GetProperty("border-image"); }
        }

        /// <summary>
        /// Outset text is stored as given, e.g. "10px" or a unitless multiple of the border width
        /// such as "1.5". Its removal member is spelled ImageOutSet.
        /// </summary>
        public string ImageOutset
        {
            set { CSS.Add("border-image-outset", value); }
            get { return CSS.GetProperty("border-image-outset"); }
        }

        /// <summary>
        /// Converted like the style properties: value.Get() on write, and
        /// OzA_NiceTypeName.GetEnumFromAttributeName unboxed to OzBorderImageRepeat on read.
        /// </summary>
        public OzBorderImageRepeat? ImageRepeat
        {
            set { CSS.Add("border-image-repeat", value.Get()); }
            get { return (OzBorderImageRepeat)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(OzBorderImageRepeat), CSS.GetProperty("border-image-repeat")); }
        }

        /// <summary>
        /// Slice text goes through unchanged, so up to four offsets and any "fill" keyword must
        /// already be in the string.
        /// </summary>
        public string ImageSlice
        {
            set { CSS.Add("border-image-slice", value); }
            get { return CSS.GetProperty("border-image-slice"); }
        }

        /// <summary>
        /// The source is stored verbatim, so a url(...) wrapper must be part of the value.
        /// </summary>
        public string ImageSource
        {
            set { CSS.Add("border-image-source", value); }
            get { return CSS.GetProperty("border-image-source"); }
        }

        public string ImageWidth
        {
            set { CSS.Add("border-image-width", value); }
            get { return CSS.GetProperty("border-image-width"); }
        }

        /// <summary>
        /// Second accessor over "border-left", the same key as BorderLeft.
        /// </summary>
        public string Left
        {
            set { CSS.Add("border-left", value); }
            get { return CSS.GetProperty("border-left"); }
        }

        /// <summary>
        /// OzColor view of "border-left-color"; LeftColorStr is the unconverted view of the same
        /// key.
        /// </summary>
        public OzColor LeftColor
        {
            set { CSS.Add("border-left-color", OzColorTranslator.ToHtml(value)); }
            get { return OzColorTranslator.FromHtml(CSS.GetProperty("border-left-color")); }
        }

        public string LeftColorStr
        {
            set { CSS.Add("border-left-color", value); }
            get { return CSS.GetProperty("border-left-color"); }
        }

        /// <summary>
        /// Left-edge style over "border-left-style", converted the same way as BorderBottomStyle.
        /// </summary>
        public OzBorderStyle? BorderLeftStyle
        {
            set { CSS.Add("border-left-style", value.Get()); }
            get { return (OzBorderStyle)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(OzBorderStyle), CSS.GetProperty("border-left-style")); }
        }

        public string LeftWidth
        {
            set { CSS.Add("border-left-width", value); }
            get { return CSS.GetProperty("border-left-width"); }
        }

        /// <summary>
        /// "border-radius" shorthand for all four corners. Each corner-radius property uses its own
        /// key, so removing one of those leaves the shorthand and the other corners set.
        /// </summary>
        public string Radius
        {
            set { CSS.Add("border-radius", value); }
            get { return CSS.GetProperty("border-radius"); }
        }

        /// <summary>
        /// Second accessor over "border-right", shared with BorderRight.
        /// </summary>
        public string Right
        {
            set { CSS.Add("border-right", value); }
            get { return CSS.GetProperty("border-right"); }
        }

        /// <summary>
        /// OzColor view of "border-right-color", paired with RightColorStr on the same key.
        /// </summary>
        public OzColor RightColor
        {
            set { CSS.Add("border-right-color", OzColorTranslator.ToHtml(value)); }
            get { return OzColorTranslator.FromHtml(CSS.GetProperty("border-right-color")); }
        }

        public string RightColorStr
        {
            set { CSS.Add("border-right-color", value); }
            get { return CSS.GetProperty("border-right-color"); }
        }

        public OzBorderStyle? BorderRightStyle
        {
            set { CSS.Add("border-right-style", value.Get()); }
            get { return (OzBorderStyle)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(OzBorderStyle), CSS.GetProperty("border-right-style")); }
        }

        public string RightWidth
        {
            set { CSS.Add("border-right-width", value); }
            get { return CSS.GetProperty("border-right-width"); }
        }

        /// <summary>
        /// Second accessor over "border-top", shared with BorderTop.
        /// </summary>
        public string Top
        {
            set { CSS.Add("border-top", value); }
            get { return CSS.GetProperty("border-top"); }
        }

        public OzColor TopColor
        {
            set { CSS.Add("border-top-color", OzColorTranslator.ToHtml(value)); }
            get { return OzColorTranslator.FromHtml(CSS.GetProperty("border-top-color")); }
        }

        public string TopColorStr
        {
            set { CSS.Add("border-top-color", value); }
            get { return CSS.GetProperty("border-top-color"); }
        }

        /// <summary>
        /// Top corner radii pass text through like the bottom ones; TopLeftRadius and
        /// TopRightRadius each have their own removal case.
        /// </summary>
        public string TopLeftRadius
        {
            set { CSS.Add("border-top-left-radius", value); }
            get { return CSS.GetProperty("border-top-left-radius"); }
        }

        public string TopRightRadius
        {
            set { CSS.Add("border-top-right-radius", value); }
            get { return CSS.GetProperty("border-top-right-radius"); }
        }

        public OzBorderStyle? BorderTopStyle
        {
            set { CSS.Add("border-top-style", value.Get()); }
            get { return (OzBorderStyle)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(OzBorderStyle), CSS.GetProperty("border-top-style")); }
        }

        public string TopWidth
        {
            set { CSS.Add("border-top-width", value); }
            get { return CSS.GetProperty("border-top-width"); }
        }

        /// <summary>
        /// Writes "box-shadow", not a border-prefixed key, although it sits in this class and is
        /// removed by the Shadow member.
        /// </summary>
        public string Shadow
        {
            set { CSS.Add("box-shadow", value); }
            get { return CSS.GetProperty("box-shadow"); }
        }

        /// <summary>
        /// Style for all edges through the "border-style" shorthand; BorderTopStyle and the other
        /// edge properties write separate keys.
        /// </summary>
        public OzBorderStyle? Style
        {
            set { CSS.Add("border-style", value.Get()); }
            get { return (OzBorderStyle)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(OzBorderStyle), CSS.GetProperty("border-style")); }
        }

        /// <summary>
        /// Shorthand width for all edges, as text; per-edge widths such as TopWidth use their own
        /// keys.
        /// </summary>
        public string Width
        {
            set { CSS.Add("border-width", value); }
            get { return CSS.GetProperty("border-width"); }
        }
        /// <summary>
        /// Switches from an enum member to one CSS key. A case that shares its key with another
        /// property, like Bottom for "border-bottom", clears it for both names. A member with no
        /// case changes nothing.
        /// </summary>
        public override void RemoveCSS(BorderPropertiesEnum propertyName)
        {
            switch (propertyName)
            {
                case BorderPropertiesEnum.Border:
                    CSS.Remove("border");
                    break;
                case BorderPropertiesEnum.Bottom:
                    CSS.Remove("border-bottom");
                    break;
                case BorderPropertiesEnum.BottomColor:
                    CSS.Remove("border-bottom-color");
                    break;
                case BorderPropertiesEnum.BottomLeftRadius:
                    CSS.Remove("border-bottom-left-radius");
                    break;
                case BorderPropertiesEnum.BottomRightRadius:
                    CSS.Remove("border-bottom-right-radius");
                    break;
                case BorderPropertiesEnum.BorderBottomStyle:
                    CSS.Remove("border-bottom-style");
                    break;
                case BorderPropertiesEnum.BottomWidth:
                    CSS.Remove("border-bottom-width");
                    break;
                case BorderPropertiesEnum.Color:
                    CSS.Remove("border-color");
                    break;
                case BorderPropertiesEnum.Image:
                    CSS.Remove("border-image");
                    break;
                case BorderPropertiesEnum.ImageOutSet:
                    CSS.Remove("border-image-outset");
                    break;
                case BorderPropertiesEnum.ImageRepeat:
                    CSS.Remove("border-image-repeat");
                    break;
                case BorderPropertiesEnum.ImageSlice:
                    CSS.Remove("border-image-slice");
                    break;
                case BorderPropertiesEnum.ImageSource:
                    CSS.Remove("border-image-source");
                    break;
                case BorderPropertiesEnum.ImageWidth:
                    CSS.Remove("border-image-width");
                    break;
                case BorderPropertiesEnum.Left:
                    CSS.Remove("border-left");
                    break;
                case BorderPropertiesEnum.LeftColor:
                    CSS.Remove("border-left-color");
                    break;
                case BorderPropertiesEnum.BorderLeftStyle:
                    CSS.Remove("border-left-style");
                    break;
                case BorderPropertiesEnum.LeftWidth:
                    CSS.Remove("border-left-width");
                    break;
                case BorderPropertiesEnum.Radius:
                    CSS.Remove("border-radius");
                    break;
                case BorderPropertiesEnum.Right:
                    CSS.Remove("border-right");
                    break;
                case BorderPropertiesEnum.RightColor:
                    CSS.Remove("border-right-color");
                    break;
                case BorderPropertiesEnum.BorderRightStyle:
                    CSS.Remove("border-right-style");
                    break;
                case BorderPropertiesEnum.RightWidth:
                    CSS.Remove("border-right-width");
                    break;
                case BorderPropertiesEnum.Top:
                    CSS.Remove("border-top");
                    break;
                case BorderPropertiesEnum.TopColor:
                    CSS.Remove("border-top-color");
                    break;
                case BorderPropertiesEnum.BorderTopStyle:
                    CSS.Remove("border-top-style");
                    break;
                case BorderPropertiesEnum.TopWidth:
                    CSS.Remove("border-top-width");
                    break;
                case BorderPropertiesEnum.TopRightRadius:
                    CSS.Remove("border-top-right-radius");
                    break;
                case BorderPropertiesEnum.TopLeftRadius:
                    CSS.Remove("border-top-left-radius");
                    break;
                // Shadow clears "box-shadow", matching the Shadow property's key.
                case BorderPropertiesEnum.Shadow:
                    CSS.Remove("box-shadow");
                    break;
                case BorderPropertiesEnum.Style:
                    CSS.Remove("border-style");
                    break;
                case BorderPropertiesEnum.Width:
                    CSS.Remove("border-width");
                    break;
            }
        }
    }
}
