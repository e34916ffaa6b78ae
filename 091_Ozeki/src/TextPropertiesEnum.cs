/*
 * Names the CSS text and font properties, each with its property name as display text; several,
 * such as TextAlign and TextDecoration, share a name with the enum listing that property's values.
 * Numbers are implicit and run through both groups, text from 0 to 16 and font from 17 to 23.
 */
namespace Ozeki;

public enum TextPropertiesEnum : int {
    //--Text--:
    [OzA_NiceTypeName("letter-spacing")]
    LetterSpacing,
    [OzA_NiceTypeName("line-height")]
    LineHeight,
    [OzA_NiceTypeName("tab-size")]
    TabSize,
    [OzA_NiceTypeName("text-align")]
    TextAlign,
    [OzA_NiceTypeName("text-align-last")]
    TextAlignLast,
    [OzA_NiceTypeName("text-indent")]
    TextIndent,
    [OzA_NiceTypeName("text-justify")]
    TextJustify,
    [OzA_NiceTypeName("text-transform")]
    TextTransform,
    [OzA_NiceTypeName("white-space")]
    WhiteSpace,
    [OzA_NiceTypeName("word-break")]
    WordBreak,
    [OzA_NiceTypeName("word-spacing")]
    WordSpacing,
    [OzA_NiceTypeName("word-wrap")]
    WordWrap,
    [OzA_NiceTypeName("text-decoration")]
    TextDecoration,
    [OzA_NiceTypeName("text-decoration-color")]
    TextDecorationColor,
    [OzA_NiceTypeName("text-decoration-line")]
    TextDecorationLine,
    [OzA_NiceTypeName("text-decoration-style")]
    TextDecorationStyle,
    [OzA_NiceTypeName("text-shadow")]
    TextShadow,

    //--Font--:
    [OzA_NiceTypeName("font")]
    Font,
    /// <summary>
    /// FontFamily is 18, one past Font (17), the first member of the font group.
    /// </summary>
    [OzA_NiceTypeName("font-family")]
    FontFamily,
    [OzA_NiceTypeName("font-size")]
    FontSize,
    [OzA_NiceTypeName("font-size-adjust")]
    FontSizeAdjust,
    [OzA_NiceTypeName("font-style")]
    FontStyle,
    [OzA_NiceTypeName("font-variant")]
    FontVariant,
    [OzA_NiceTypeName("font-weight")]
    FontWeight
}
