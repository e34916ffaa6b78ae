/*
 * Enumerates outline line styles with fixed values 0 to 11; None is 0, so an unset value of this
 * type means no outline.
 */
namespace Ozeki
{
    /// <summary>
    /// Line style of the outline. Each member carries its stylesheet value.
    /// </summary>
    public enum BasicUIOutlineStyle
    {
        [OzA_NiceTypeName("none")]
        None = 0,

        [OzA_NiceTypeName("hidden")]
        Hidden = 1,

        [OzA_NiceTypeName("dotted")]
        Dotted = 2,

        [OzA_NiceTypeName("dashed")]
        Dashed = 3,

        [OzA_NiceTypeName("solid")]
        Solid = 4,

        [OzA_NiceTypeName("double")]
        Double = 5,

        [OzA_NiceTypeName("groove")]
        Groove = 6,

        [OzA_NiceTypeName("ridge")]
        Ridge = 7,

        [OzA_NiceTypeName("inset")]
        Inset = 8,

        [OzA_NiceTypeName("outset")]
        Outset = 9,

        /// <summary>
        /// Initial and Inherit are the general stylesheet keywords, not line styles.
        /// </summary>
        [OzA_NiceTypeName("initial")]
        Initial = 10,

        [OzA_NiceTypeName("inherit")]
        Inherit = 11,
    }
}
