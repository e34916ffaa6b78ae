/*
 * Lists the CSS border properties, plus box-shadow, as enum members, each paired through its
 * OzA_NiceTypeName attribute with the exact CSS property name. Most member names drop the border-
 * prefix, while Border and the four side style members such as BorderBottomStyle keep it, so the
 * attribute text rather than the identifier holds the real CSS spelling.
 */
namespace Ozeki
{
    /// <summary>
    /// https://www.w3schools.com/cssref/pr_class.asp
    /// </summary>
    public enum BorderPropertiesEnum
    {
        /// <summary>
        /// No member sets a number, so values follow declaration order from zero: Border is 0,
        /// Image is 8 and Width is 31. Inserting or reordering members shifts every later value,
        /// which matters wherever a value is stored or compared as an integer. Border, being 0, is
        /// also the default of an unset field.
        /// </summary>
        [OzA_NiceTypeName("border")]
        Border,

        [OzA_NiceTypeName("border-bottom")]
        Bottom,

        [OzA_NiceTypeName("border-bottom-color")]
        BottomColor,

        [OzA_NiceTypeName("border-bottom-left-radius")]
        BottomLeftRadius,

        [OzA_NiceTypeName("border-bottom-right-radius")]
        BottomRightRadius,

        [OzA_NiceTypeName("border-bottom-style")]
        BorderBottomStyle,

        [OzA_NiceTypeName("border-bottom-width")]
        BottomWidth,

        [OzA_NiceTypeName("border-color")]
        Color,

        /// <summary>
        /// https://www.w3schools.com/cssref/css3_pr_border-image.asp
        /// </summary>
        [OzA_NiceTypeName("border-image")]
        Image,

        [OzA_NiceTypeName("border-image-outset")]
        ImageOutSet,

        [OzA_NiceTypeName("border-image-repeat")]
        ImageRepeat,

        [OzA_NiceTypeName("border-image-slice")]
        ImageSlice,

        [OzA_NiceTypeName("border-image-source")]
        ImageSource,

        [OzA_NiceTypeName("border-image-width")]
        ImageWidth,

        [OzA_NiceTypeName("border-left")]
        Left,

        [OzA_NiceTypeName("border-left-color")]
        LeftColor,

        [OzA_NiceTypeName("border-left-style")]
        BorderLeftStyle,

        [OzA_NiceTypeName("border-left-width")]
        LeftWidth,

        [OzA_NiceTypeName("border-radius")]
        Radius,

        [OzA_NiceTypeName("border-right")]
        Right,

        [OzA_NiceTypeName("border-right-color")]
        RightColor,

        [OzA_NiceTypeName("border-right-style")]
        BorderRightStyle,

        [OzA_NiceTypeName("border-right-width")]
        RightWidth,

        [OzA_NiceTypeName("border-top")]
        Top,

        [OzA_NiceTypeName("border-top-color")]
        TopColor,

        [OzA_NiceTypeName("border-top-style")]
        BorderTopStyle,

        [OzA_NiceTypeName("border-top-width")]
        TopWidth,

        [OzA_NiceTypeName("border-top-left-radius")]
        TopLeftRadius,

        [OzA_NiceTypeName("border-top-right-radius")]
        TopRightRadius,

        /// <summary>
        /// Shadow maps to box-shadow, the only text in this enum without the border prefix.
        /// </summary>
        [OzA_NiceTypeName("box-shadow")]
        Shadow,

        [OzA_NiceTypeName("border-style")]
        Style,

        [OzA_NiceTypeName("border-width")]
        Width,
    }
}
