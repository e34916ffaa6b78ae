namespace Ozeki
{
    /// <summary>Enabled type.</summary>
    public enum OzEnabledType : byte
    {
        /// <summary>Enabled.</summary>
        [OzA_NiceTypeName("Enabled")]
        Enabled,

        /// <summary>Disabled.</summary>
        [OzA_NiceTypeName("Disabled")]
        Disabled
    }
}
