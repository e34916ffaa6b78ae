namespace Ozeki
{
    /// <summary>
    /// Image properties.
    /// </summary>
    public enum ImagePropertiesEnum
    {
        /// <summary>image-orientation.</summary>
        [OzA_NiceTypeName("image-orientation")]
        Orientation = 0,

        /// <summary>image-rendering.</summary>
        [OzA_NiceTypeName("image-rendering")]
        Rendering = 1,

        /// <summary>image-resolution.</summary>
        [OzA_NiceTypeName("image-resolution")]
        Resolution = 2,

        /// <summary>object-fit.</summary>
        [OzA_NiceTypeName("object-fit")]
        ObjectFit = 3,

        /// <summary>object-position.</summary>
        [OzA_NiceTypeName("object-position")]
        ObjectPosition = 4
    }
}
