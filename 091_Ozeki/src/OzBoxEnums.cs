/*
 * Pairs C# enum members with CSS text through the OzA_NiceTypeName attribute, whose string gives
 * the exact property name or keyword for each member. Three enums name CSS properties:
 * BoxPropertiesEnum, ColorPropertiesEnum and CounterPropertiesEnum. Most of the others list the
 * keywords for a single property, such as display, position or flex-wrap, and usually end with the
 * CSS-wide initial and inherit. CPUPlatform stands apart and names processor platforms. No member
 * sets an explicit number, so each takes its position from zero in declaration order, and the
 * first member is the default of an unset field.
 */
using Ozeki;

namespace Ozeki
{
    public enum BoxAlignContent
    {
        /// <summary>
        /// Stretch is 0 and so the default. The attribute text spells underscores in member names
        /// as hyphens, so Flex_Start becomes flex-start.
        /// </summary>
        [OzA_NiceTypeName("stretch")]
        Stretch,

        [OzA_NiceTypeName("center")]
        Center,

        [OzA_NiceTypeName("flex-start")]
        Flex_Start,

        [OzA_NiceTypeName("flex-end")]
        Flex_End,

        [OzA_NiceTypeName("space-between")]
        Space_Between,

        [OzA_NiceTypeName("space-around")]
        Space_Around,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    public enum BoxAlignItems
    {
        /// <summary>
        /// This enum shares member names with BoxAlignContent but not their numbers. Baseline
        /// replaces the two space- members, so Initial is 5 here and 6 there, and casting one enum
        /// to the other by value picks the wrong keyword.
        /// </summary>
        [OzA_NiceTypeName("stretch")]
        Stretch,

        [OzA_NiceTypeName("center")]
        Center,

        [OzA_NiceTypeName("flex-start")]
        Flex_Start,

        [OzA_NiceTypeName("flex-end")]
        Flex_End,

        [OzA_NiceTypeName("baseline")]
        Baseline,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/pr_class_clear.asp
    /// </summary>
    public enum BoxClear
    {
        /// <summary>
        /// None is 0, so an unset BoxClear means no clearing.
        /// </summary>
        [OzA_NiceTypeName("none")]
        None,

        [OzA_NiceTypeName("left")]
        Left,

        [OzA_NiceTypeName("right")]
        Right,

        [OzA_NiceTypeName("both")]
        Both,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/pr_class_display.asp
    /// </summary>
    public enum BoxDisplay
    {
        /// <summary>
        /// Inline is 0 and so the default, and values run up to Grid at 21. Contents and Grid
        /// follow Initial and Inherit, so the CSS-wide keywords are not the last members here. New
        /// members belong at the end to keep the existing numbers.
        /// </summary>
        [OzA_NiceTypeName("inline")]
        Inline,

        [OzA_NiceTypeName("block")]
        Block,

        [OzA_NiceTypeName("flex")]
        Flex,

        [OzA_NiceTypeName("inline-block")]
        Inline_Block,

        [OzA_NiceTypeName("inline-flex")]
        Inline_Flex,

        [OzA_NiceTypeName("inline-table")]
        Inline_Table,

        [OzA_NiceTypeName("list-item")]
        List_Item,

        [OzA_NiceTypeName("run-in")]
        Run_In,

        [OzA_NiceTypeName("table")]
        Table,

        [OzA_NiceTypeName("table-caption")]
        Table_Caption,

        [OzA_NiceTypeName("table-column-group")]
        Table_Column_Group,

        [OzA_NiceTypeName("table-header-group")]
        Table_Header_Group,

        [OzA_NiceTypeName("table-footer-group")]
        Table_Footer_Group,

        [OzA_NiceTypeName("table-row-group")]
        Table_Row_Group,

        [OzA_NiceTypeName("table-cell")]
        Table_Cell,

        [OzA_NiceTypeName("table-column")]
        Table_Column,

        [OzA_NiceTypeName("table-row")]
        Table_Row,

        [OzA_NiceTypeName("none")]
        None,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit,

        [OzA_NiceTypeName("contents")]
        Contents,

        [OzA_NiceTypeName("grid")]
        Grid
    }

    public enum BoxFlexDirection
    {
        /// <summary>
        /// Row is 0, which matches the CSS initial direction of a flex container.
        /// </summary>
        [OzA_NiceTypeName("row")]
        Row,

        [OzA_NiceTypeName("row-reverse")]
        Row_Reverse,

        [OzA_NiceTypeName("column")]
        Column,

        [OzA_NiceTypeName("column-reverse")]
        Column_Reverse,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    public enum BoxFlexWrap
    {
        /// <summary>
        /// Nowrap is 0, which is also the CSS initial value of flex-wrap.
        /// </summary>
        [OzA_NiceTypeName("nowrap")]
        Nowrap,

        [OzA_NiceTypeName("wrap")]
        Wrap,

        [OzA_NiceTypeName("wrap-reverse")]
        Wrap_Reverse,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/pr_class_float.asp
    /// </summary>
    public enum BoxFloat
    {
        /// <summary>
        /// None is 0, so an unset BoxFloat reads as no float.
        /// </summary>
        [OzA_NiceTypeName("none")]
        None,

        [OzA_NiceTypeName("left")]
        Left,

        [OzA_NiceTypeName("right")]
        Right,

        [OzA_NiceTypeName("both")]
        Both,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    public enum BoxJustifyContent
    {
        /// <summary>
        /// The order here differs from BoxAlignContent: Center is 2 here but 1 there, so these two
        /// enums cannot be swapped by number either.
        /// </summary>
        [OzA_NiceTypeName("flex-start")]
        Flex_Start,

        [OzA_NiceTypeName("flex-end")]
        Flex_End,

        [OzA_NiceTypeName("center")]
        Center,

        [OzA_NiceTypeName("space-between")]
        Space_Between,

        [OzA_NiceTypeName("space-around")]
        Space_Around,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/pr_class_overflow.asp
    /// </summary>
    public enum BoxOverflow
    {
        /// <summary>
        /// Visible is 0, the CSS initial overflow value.
        /// </summary>
        [OzA_NiceTypeName("visible")]
        Visible,

        [OzA_NiceTypeName("hidden")]
        Hidden,

        [OzA_NiceTypeName("scroll")]
        Scroll,

        [OzA_NiceTypeName("auto")]
        Auto,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit,

        /// <summary>
        /// VisibleAuto carries two keywords in one string, the two-value overflow shorthand that
        /// sets x first and then y.
        /// </summary>
        [OzA_NiceTypeName("visible auto")]
        VisibleAuto
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/pr_class_position.asp
    /// </summary>
    public enum BoxPosition
    {
        /// <summary>
        /// Static is 0, the CSS initial position.
        /// </summary>
        [OzA_NiceTypeName("static")]
        Static,

        [OzA_NiceTypeName("absolute")]
        Absolute,

        [OzA_NiceTypeName("fixed")]
        Fixed,

        [OzA_NiceTypeName("relative")]
        Relative,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/css_pr_class.asp
    /// </summary>
    public enum BoxPropertiesEnum
    {
        /// <summary>
        /// These members name CSS properties rather than their values. Bottom is 0 and Order is 45.
        /// </summary>
        [OzA_NiceTypeName("bottom")]
        Bottom,

        [OzA_NiceTypeName("clear")]
        Clear,

        [OzA_NiceTypeName("clip")]
        Clip,

        [OzA_NiceTypeName("display")]
        Display,

        [OzA_NiceTypeName("float")]
        Float,

        [OzA_NiceTypeName("height")]
        Height,

        [OzA_NiceTypeName("left")]
        Left,

        [OzA_NiceTypeName("overflow")]
        Overflow,

        [OzA_NiceTypeName("overflow-x")]
        OverflowX,

        [OzA_NiceTypeName("overflow-y")]
        OverflowY,

        [OzA_NiceTypeName("padding")]
        Padding,

        [OzA_NiceTypeName("padding-bottom")]
        PaddingBottom,

        [OzA_NiceTypeName("padding-left")]
        Paddingleft,

        [OzA_NiceTypeName("padding-right")]
        PaddingRight,

        [OzA_NiceTypeName("padding-top")]
        PaddingTop,

        [OzA_NiceTypeName("margin")]
        Margin,

        [OzA_NiceTypeName("margin-bottom")]
        MarginBottom,

        [OzA_NiceTypeName("margin-left")]
        Marginleft,

        [OzA_NiceTypeName("margin-right")]
        MarginRight,

        [OzA_NiceTypeName("margin-top")]
        MarginTop,

        [OzA_NiceTypeName("position")]
        Position,

        [OzA_NiceTypeName("right")]
        Right,

        [OzA_NiceTypeName("top")]
        Top,

        [OzA_NiceTypeName("visibility")]
        Visibility,

        [OzA_NiceTypeName("width")]
        Width,

        [OzA_NiceTypeName("vertical-align")]
        VerticalAlign,

        /// <summary>
        /// Member names here use no underscores, so a hyphen such as the one in z-index appears
        /// only in the attribute text.
        /// </summary>
        [OzA_NiceTypeName("z-index")]
        Zindex,

        [OzA_NiceTypeName("user-select")]
        UserSelect,

        // Flex Box

        [OzA_NiceTypeName("align-content")]
        AlignContent,

        [OzA_NiceTypeName("align-items")]
        AlignItems,

        [OzA_NiceTypeName("align-self")]
        AlignSelf,

        /// <summary>
        /// BoxDisplay carries display, the same text as Display at 3, so the text alone does not
        /// tell the two members apart. This member is 31.
        /// </summary>
        [OzA_NiceTypeName("display")]
        BoxDisplay,

        [OzA_NiceTypeName("flex")]
        Flex,

        [OzA_NiceTypeName("flex-basis")]
        FlexBasis,

        [OzA_NiceTypeName("flex-direction")]
        FlexDirection,

        [OzA_NiceTypeName("flex-flow")]
        FlexFlow,

        [OzA_NiceTypeName("flex-grow")]
        FlexGrow,

        [OzA_NiceTypeName("flex-shrink")]
        FlexShrink,

        [OzA_NiceTypeName("flex-wrap")]
        FlexWrap,

        [OzA_NiceTypeName("justify-content")]
        JustifyContent,

        /// <summary>
        /// MarginLeft, at 40, repeats margin-left from Marginleft at 17, and the two names differ
        /// only in letter case.
        /// </summary>
        [OzA_NiceTypeName("margin-left")]
        MarginLeft,

        [OzA_NiceTypeName("max-width")]
        MaxWidth,

        [OzA_NiceTypeName("max-height")]
        MaxHeight,

        [OzA_NiceTypeName("min-height")]
        MinHeight,

        [OzA_NiceTypeName("min-width")]
        MinWidth,

        [OzA_NiceTypeName("order")]
        Order,
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/pr_user-select.asp
    /// </summary>
    /// <seealso cref="System.Enum" />
    public enum BoxUserSelect
    {
        /// <summary>
        /// This enum has only three members and no initial or inherit; None is 0.
        /// </summary>
        [OzA_NiceTypeName("none")]
        None,

        [OzA_NiceTypeName("text")]
        Text,

        [OzA_NiceTypeName("all")]
        All
    }

    public enum BoxVerticalAlign
    {
        /// <summary>
        /// Baseline is 0, the CSS initial vertical-align value.
        /// </summary>
        [OzA_NiceTypeName("baseline")]
        Baseline,

        [OzA_NiceTypeName("sub")]
        Sub,

        [OzA_NiceTypeName("super")]
        Super,

        [OzA_NiceTypeName("top")]
        Top,

        [OzA_NiceTypeName("text-top")]
        Text_Top,

        [OzA_NiceTypeName("middle")]
        Middle,

        [OzA_NiceTypeName("bottom")]
        Bottom,

        [OzA_NiceTypeName("text-bottom")]
        Text_Bottom,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/pr_class_visibility.asp
    /// </summary>
    /// <seealso cref="System.Enum" />
    public enum BoxVisibility
    {
        /// <summary>
        /// Visible is 0 and so the default of an unset field.
        /// </summary>
        [OzA_NiceTypeName("visible")]
        Visible,

        [OzA_NiceTypeName("hidden")]
        Hidden,

        [OzA_NiceTypeName("collapse")]
        Collapse,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }

    public enum CPUPlatform
    {
        /// <summary>
        /// This enum names processor platforms, not CSS. Unknown is last at 6, so an unset
        /// CPUPlatform field reads as X86 at 0, not as Unknown. The attribute text is lower case
        /// for the first four members and capitalized from Mips on, which matters to any
        /// case-sensitive comparison.
        /// </summary>
        [OzA_NiceTypeName("x86")]
        X86,

        [OzA_NiceTypeName("x64")]
        X64,

        [OzA_NiceTypeName("arm")]
        Arm,

        [OzA_NiceTypeName("armhf")]
        Armhf,

        [OzA_NiceTypeName("Mips")]
        Mips,

        [OzA_NiceTypeName("Mips64")]
        Mips64,

        [OzA_NiceTypeName("Unknown")]
        Unknown,
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/css_pr_class.asp
    /// </summary>
    public enum ColorPropertiesEnum
    {
        /// <summary>
        /// Like BoxPropertiesEnum, these members name CSS properties rather than their values.
        /// </summary>
        [OzA_NiceTypeName("color")]
        Color,

        [OzA_NiceTypeName("opacity")]
        Opacity
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/css_pr_class.asp
    /// </summary>
    public enum CounterPropertiesEnum
    {
        /// <summary>
        /// CounterIncrement is 0 and CounterReset is 1.
        /// </summary>
        [OzA_NiceTypeName("counter-increment")]
        CounterIncrement,

        [OzA_NiceTypeName("counter-reset")]
        CounterReset,
    }

    /// <summary>
    /// https://www.w3schools.com/cssref/pr_font_font-variant.asp
    /// </summary>
    public enum FontVariant
    {
        /// <summary>
        /// Normal is 0 and so the default; Small_Caps maps to small-caps.
        /// </summary>
        [OzA_NiceTypeName("normal")]
        Normal,

        [OzA_NiceTypeName("small-caps")]
        Small_Caps,

        [OzA_NiceTypeName("initial")]
        Initial,

        [OzA_NiceTypeName("inherit")]
        Inherit
    }
}
