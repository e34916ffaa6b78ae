/*
 * Gives typed access to the text layout, decoration and font keys of a shared CSSGenerator.
 * Free-form values such as spacing, sizes, shadows and font families pass through as text, and
 * colors convert with OzColorTranslator. Keyword properties turn enum members into text with
 * value.Get() and back with OzA_NiceTypeName.GetEnumFromAttributeName. They unbox to the
 * non-nullable enum, so those getters do not return null themselves. RemoveCSS maps enum members
 * back to single keys.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class TextProperties : CSSProperties<TextPropertiesEnum>
    {
        public TextProperties(CSSGenerator css) : base(css) { }

        /// <summary>
        /// Spacing text such as "0.1em" or "normal" is stored as given; no unit is appended.
        /// </summary>
        public string LetterSpacing
        {
            set { CSS.Add("letter-spacing", value); }
            get { return CSS.GetProperty("letter-spacing"); }
        }

        /// <summary>
        /// Stored verbatim, so "1.5", a multiple of the font size in CSS, and "1.5em" remain
        /// distinct values.
        /// </summary>
        public string LineHeight
        {
            set { CSS.Add("line-height", value); }
            get { return CSS.GetProperty("line-height"); }
        }

        /// <summary>
        /// Tab size text is not checked, so either a count like "4" or a length like "2em" goes
        /// through.
        /// </summary>
        public string TabSize
        {
            set { CSS.Add("tab-size", value); }
            get { return CSS.GetProperty("tab-size"); }
        }

        /// <summary>
        /// Keyword property: value.Get() gives the stored text, and the getter unboxes the parsed
        /// result to TextAlign.
        /// </summary>
        public TextAlign? TextAlign
        {
            set { CSS.Add("text-align", value.Get()); }
            get { return (TextAlign)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextAlign), CSS.GetProperty("text-align")); }
        }

        /// <summary>
        /// Covers only the last line of a block and is kept under its own "text-align-last" key,
        /// separate from TextAlign.
        /// </summary>
        public TextAlignLast? TextAlignLast
        {
            set { CSS.Add("text-align-last", value.Get()); }
            get { return (TextAlignLast)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextAlignLast), CSS.GetProperty("text-align-last")); }
        }

        /// <summary>
        /// Indent text, e.g. "2em" or "5%", is passed through with no parsing.
        /// </summary>
        public string TextIndent
        {
            set { CSS.Add("text-indent", value); }
            get { return CSS.GetProperty("text-indent"); }
        }

        /// <summary>
        /// Same enum round trip over "text-justify", with TextJustify as the target type.
        /// </summary>
        public TextJustify? TextJustify
        {
            set { CSS.Add("text-justify", value.Get()); }
            get { return (TextJustify)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextJustify), CSS.GetProperty("text-justify")); }
        }

        /// <summary>
        /// Same enum round trip as TextAlign, over "text-transform".
        /// </summary>
        public TextTransform? TextTransform
        {
            set { CSS.Add("text-transform", value.Get()); }
            get { return (TextTransform)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextTransform), CSS.GetProperty("text-transform")); }
        }

        /// <summary>
        /// Writes the "white-space" key through the TextWhiteSpace enum and reads it back the same
        /// way.
        /// </summary>
        public TextWhiteSpace? WhiteSpace
        {
            set { CSS.Add("white-space", value.Get()); }
            get { return (TextWhiteSpace)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextWhiteSpace), CSS.GetProperty("white-space")); }
        }

        public TextOverflow? TextOverflow
        {
            set { CSS.Add("text-overflow", value.Get()); }
            get { return (TextOverflow)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextOverflow), CSS.GetProperty("text-overflow")); }
        }

        /// <summary>
        /// WordBreak and WordWrap write the separate "word-break" and "word-wrap" keys, each with
        /// its own enum type and removal case.
        /// </summary>
        public TextWordBreak? WordBreak
        {
            set { CSS.Add("word-break", value.Get()); }
            get { return (TextWordBreak)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextWordBreak), CSS.GetProperty("word-break")); }
        }

        /// <summary>
        /// Word spacing text is stored unchanged, like LetterSpacing.
        /// </summary>
        public string WordSpacing
        {
            set { CSS.Add("word-spacing", value); }
            get { return CSS.GetProperty("word-spacing"); }
        }

        public TextWordWrap? WordWrap
        {
            set { CSS.Add("word-wrap", value.Get()); }
            get { return (TextWordWrap)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextWordWrap), CSS.GetProperty("word-wrap")); }
        }

        /// <summary>
        /// The "text-decoration" shorthand. TextDecorationLine below reuses the TextDecoration enum
        /// type but writes the separate "text-decoration-line" key.
        /// </summary>
        public TextDecoration? TextDecoration
        {
            set { CSS.Add("text-decoration", value.Get()); }
            get { return (TextDecoration)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextDecoration), CSS.GetProperty("text-decoration")); }
        }

        /// <summary>
        /// OzColor view of "text-decoration-color", converted by OzColorTranslator.
        /// TextDecorationColorStr addresses the same key without conversion, and
        /// RemoveCSS(TextDecorationColor) clears it for both.
        /// </summary>
        public OzColor TextDecorationColor
        {
            set { CSS.Add("text-decoration-color", OzColorTranslator.ToHtml(value)); }
            get { return OzColorTranslator.FromHtml(CSS.GetProperty("text-decoration-color")); }
        }

        /// <summary>
        /// Raw-text access to "text-decoration-color" for values set or read without
        /// OzColorTranslator.
        /// </summary>
        public string TextDecorationColorStr
        {
            set { CSS.Add("text-decoration-color", value); }
            get { return CSS.GetProperty("text-decoration-color"); }
        }

        /// <summary>
        /// Uses the same enum type as TextDecoration, and the text for a member comes from the same
        /// value.Get() call under either key.
        /// </summary>
        public TextDecoration? TextDecorationLine
        {
            set { CSS.Add("text-decoration-line", value.Get()); }
            get { return (TextDecoration)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextDecoration), CSS.GetProperty("text-decoration-line")); }
        }

        /// <summary>
        /// Line style of the decoration, converted through TextDecorationStyle on both read and
        /// write.
        /// </summary>
        public TextDecorationStyle? TextDecorationStyle
        {
            set { CSS.Add("text-decoration-style", value.Get()); }
            get { return (TextDecorationStyle)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(TextDecorationStyle), CSS.GetProperty("text-decoration-style")); }
        }

        /// <summary>
        /// Shadow text such as "1px 1px 2px gray" is stored verbatim; several comma-separated
        /// shadows fit in one string.
        /// </summary>
        public string TextShadow
        {
            set { CSS.Add("text-shadow", value); }
            get { return CSS.GetProperty("text-shadow"); }
        }

        /// <summary>
        /// "font" shorthand under its own key; RemoveCSS(Font) leaves font-family, font-size and
        /// the other font keys in place.
        /// </summary>
        public string Font
        {
            set { CSS.Add("font", value); }
            get { return CSS.GetProperty("font"); }
        }

        /// <summary>
        /// Family list text such as "Arial, sans-serif" is stored unchanged.
        /// </summary>
        public string FontFamily
        {
            set { CSS.Add("font-family", value); }
            get { return CSS.GetProperty("font-family"); }
        }

        /// <summary>
        /// Size text is not converted, so "12px", "1.2em" and keywords like "small" all pass
        /// through.
        /// </summary>
        public string FontSize
        {
            set { CSS.Add("font-size", value); }
            get { return CSS.GetProperty("font-size"); }
        }

        /// <summary>
        /// Adjust value as text, e.g. "0.5" or "none".
        /// </summary>
        public string FontSizeAdjust
        {
            set { CSS.Add("font-size-adjust", value); }
            get { return CSS.GetProperty("font-size-adjust"); }
        }

        /// <summary>
        /// FontStyle, FontVariant and FontWeight are keyword properties, each over its own font key
        /// and unboxed to its enum on read.
        /// </summary>
        public OzFontStyle? FontStyle
        {
            set { CSS.Add("font-style", value.Get()); }
            get { return (OzFontStyle)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(OzFontStyle), CSS.GetProperty("font-style")); }
        }

        public FontVariant? FontVariant
        {
            set { CSS.Add("font-variant", value.Get()); }
            get { return (FontVariant)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(FontVariant), CSS.GetProperty("font-variant")); }
        }

        public OzFontWeight? FontWeight
        {
            set { CSS.Add("font-weight", value.Get()); }
            get { return (OzFontWeight)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(OzFontWeight), CSS.GetProperty("font-weight")); }
        }

        /// <summary>
        /// One case per key. TextDecorationColor and TextDecorationColorStr share the
        /// TextDecorationColor case, and a member with no case leaves the generator as it is.
        /// </summary>
        public override void RemoveCSS(TextPropertiesEnum propertyName)
        {
            switch (propertyName)
            {
                case TextPropertiesEnum.LetterSpacing:
                    CSS.Remove("letter-spacing");
                    break;
                case TextPropertiesEnum.LineHeight:
                    CSS.Remove("line-height");
                    break;
                case TextPropertiesEnum.TabSize:
                    CSS.Remove("tab-size");
                    break;
                case TextPropertiesEnum.TextAlign:
                    CSS.Remove("text-align");
                    break;
                case TextPropertiesEnum.TextAlignLast:
                    CSS.Remove("text-align-last");
                    break;
                case TextPropertiesEnum.TextIndent:
                    CSS.Remove("text-indent");
                    break;
                case TextPropertiesEnum.TextJustify:
                    CSS.Remove("text-justify");
                    break;
                case TextPropertiesEnum.TextTransform:
                    CSS.Remove("text-transform");
                    break;
                case TextPropertiesEnum.WhiteSpace:
                    CSS.Remove("white-space");
                    break;
                case TextPropertiesEnum.WordBreak:
                    CSS.Remove("word-break");
                    break;
                case TextPropertiesEnum.WordSpacing:
                    CSS.Remove("word-spacing");
                    break;
                case TextPropertiesEnum.WordWrap:
                    CSS.Remove("word-wrap");
                    break;
                case TextPropertiesEnum.TextDecoration:
                    CSS.Remove("text-decoration");
                    break;
                case TextPropertiesEnum.TextDecorationColor:
                    CSS.Remove("text-decoration-color");
                    break;
                case TextPropertiesEnum.TextDecorationLine:
                    CSS.Remove("text-decoration-line");
                    break;
                case TextPropertiesEnum.TextDecorationStyle:
                    CSS.Remove("text-decoration-style");
                    break;
                case TextPropertiesEnum.TextShadow:
                    CSS.Remove("text-shadow");
                    break;
                case TextPropertiesEnum.Font:
                    CSS.Remove("font");
                    break;
                case TextPropertiesEnum.FontFamily:
                    CSS.Remove("font-family");
                    break;
                case TextPropertiesEnum.FontSize:
                    CSS.Remove("font-size");
                    break;
                case TextPropertiesEnum.FontSizeAdjust:
                    CSS.Remove("font-size-adjust");
                    break;
                case TextPropertiesEnum.FontStyle:
                    CSS.Remove("font-style");
                    break;
                case TextPropertiesEnum.FontVariant:
                    CSS.Remove("font-variant");
                    break;
                case TextPropertiesEnum.FontWeight:
                    CSS.Remove("font-weight");
                    break;
            }
        }
    }
}
