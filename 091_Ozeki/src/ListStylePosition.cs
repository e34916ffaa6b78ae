namespace Ozeki
{
    /// <summary>
    /// List style position.
    /// </summary>
    public enum ListStylePosition
    {
        /// <summary>inside.</summary>
        [OzA_NiceTypeName("inside")]
        Inside = 0,

        /// <summary>outside.</summary>
        [OzA_NiceTypeName("outside")]
        Outside = 1,

        /// <summary>initial.</summary>
        [OzA_NiceTypeName("initial")]
        Initial = 2,

        /// <summary>inherit.</summary>
        [OzA_NiceTypeName("inherit")]
        Inherit = 3
    }
}
