namespace Ozeki
{
    /// <summary>
    /// List properties.
    /// </summary>
    public enum ListPropertiesEnum
    {
        /// <summary>List sytle.</summary>
        [OzA_NiceTypeName("list-style")]
        ListStyle = 0,

        /// <summary>List style image.</summary>
        [OzA_NiceTypeName("list-style-image")]
        ListStyleImage = 1,

        /// <summary>List style position.</summary>
        [OzA_NiceTypeName("list-style-position")]
        ListStylePostion = 2,

        /// <summary>List style type.</summary>
        [OzA_NiceTypeName("list-style-type")]
        ListStyleType = 3
    }
}
