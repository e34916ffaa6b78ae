namespace Ozeki
{
    /// <summary>Is the line enabled or disabled?</summary>
    public enum OzEnum_EnabledDisabled : byte
    {
        /// <summary>Enabled.</summary>
        [OzA_NiceTypeName("Enabled")]
        Enabled,

        /// <summary>Disabled.</summary>
        [OzA_NiceTypeName("Disabled")]
        Disabled
    }
}
