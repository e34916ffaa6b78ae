namespace Ozeki
{
    /// <summary>
    /// Image rendering enumerator.
    /// </summary>
    public enum ImageRendering
    {
        /// <summary>auto.</summary>
        [OzA_NiceTypeName("auto")]
        Auto = 0,

        /// <summary>crisp-edges.</summary>
        [OzA_NiceTypeName("crisp-edges")]
        CrispEdges = 1,

        /// <summary>pixelated.</summary>
        [OzA_NiceTypeName("pixelated")]
        Pixelated = 2,

        /// <summary>inherit.</summary>
        [OzA_NiceTypeName("inherit")]
        Inherit = 3,

        /// <summary>initial.</summary>
        [OzA_NiceTypeName("initial")]
        Initial = 4,

        /// <summary>unset.</summary>
        [OzA_NiceTypeName("unset")]
        Unset = 5
    }
}
