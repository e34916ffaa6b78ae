namespace Ozeki
{
    /// <summary>
    /// Object fit enumerator.
    /// </summary>
    public enum ObjectFit
    {
        /// <summary>fill</summary>
        [OzA_NiceTypeName("fill")]
        Fill = 0,

        /// <summary>contain</summary>
        [OzA_NiceTypeName("contain")]
        Contain = 1,

        /// <summary>cover</summary>
        [OzA_NiceTypeName("cover")]
        Cover = 2,

        /// <summary>none</summary>
        [OzA_NiceTypeName("none")]
        None = 3,

        /// <summary>scale-down</summary>
        [OzA_NiceTypeName("scale-down")]
        ScaleDown = 4,

        /// <summary>inherit</summary>
        [OzA_NiceTypeName("inherit")]
        Inherit = 5,

        /// <summary>initial</summary>
        [OzA_NiceTypeName("initial")]
        Initial = 6,

        /// <summary>unset</summary>
        [OzA_NiceTypeName("unset")]
        Unset = 7,
    }
}
