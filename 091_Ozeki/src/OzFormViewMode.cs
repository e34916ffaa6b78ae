namespace Ozeki
{
    /// <summary>
    /// Form view mode.
    /// </summary>
    public enum OzFormViewMode : byte
    {
        /// <summary>Edit.</summary>
        [OzA_NiceTypeName("Edit")]
        Edit,

        /// <summary>View.</summary>
        [OzA_NiceTypeName("View")]
        View,
        
        /// <summary>None.</summary>
        [OzA_NiceTypeName("None")]
        None
    }
}
