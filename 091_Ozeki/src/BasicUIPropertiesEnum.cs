/*
 * Enumerates user-interface rules with implicit values 0 to 15 in declaration order, so inserting
 * a member renumbers every member after it.
 */
namespace Ozeki
{
    /// <summary>
    /// User-interface rules of BasicUIProperties. Each member carries its stylesheet property name.
    /// </summary>
    public enum BasicUIPropertiesEnum
    {
        [OzA_NiceTypeName("box-sizing")]
        BoxSizing,

        [OzA_NiceTypeName("content")]
        Content,

        [OzA_NiceTypeName("cursor")]
        Cursor,

        /// <summary>
        /// The nav- members control keyboard focus movement: the index sets tab order, and the four
        /// directions name the element focused next.
        /// </summary>
        [OzA_NiceTypeName("nav-down")]
        NavDown,

        [OzA_NiceTypeName("nav-index")]
        NavIndex,

        [OzA_NiceTypeName("nav-left")]
        NavLeft,

        [OzA_NiceTypeName("nav-right")]
        NavRight,

        [OzA_NiceTypeName("nav-up")]
        NavUp,

        /// <summary>
        /// Outline is the shorthand property; the four members after it set its color, offset,
        /// style and width separately.
        /// </summary>
        [OzA_NiceTypeName("outline")]
        Outline,

        [OzA_NiceTypeName("outline-color")]
        OutlineColor,

        [OzA_NiceTypeName("outline-offset")]
        OutlineOffset,

        [OzA_NiceTypeName("outline-style")]
        OutlineStyle,

        [OzA_NiceTypeName("outline-width")]
        OutlineWidth,

        [OzA_NiceTypeName("pointer-events")]
        PointerEvents,

        [OzA_NiceTypeName("resize")]
        Resize,

        [OzA_NiceTypeName("text-overflow")]
        TextOverflow,
    }
}
