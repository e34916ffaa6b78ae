namespace Ozeki
{
    /// <summary>Font style.</summary>
    public enum OzFontStyle
    {
        /// <summary>normal.</summary>
        [OzA_NiceTypeName("normal")]
        Normal,

        /// <summary>italic.</summary>
        [OzA_NiceTypeName("italic")]
        Italic,

        /// <summary>oblique.</summary>
        [OzA_NiceTypeName("oblique")]
        Oblique,

        /// <summary>initial.</summary>
        [OzA_NiceTypeName("initial")]
        Initial,

        /// <summary>inherit.</summary>
        [OzA_NiceTypeName("inherit")]
        Inherit
    }
}
