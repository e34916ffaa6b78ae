namespace Ozeki
{
    /// <summary>Configuration state.</summary>
    public enum OzConfigurationState : sbyte
    {
        /// <summary>Configured.</summary>
        [OzA_NiceTypeName("Configured")]
        Configured,

        /// <summary>Not configured.</summary>
        [OzA_NiceTypeName("NotConfigured")]
        NotConfigured,

        /// <summary>The configuration is in error.</summary>
        [OzA_NiceTypeName("Error")]
        Error
    }
}
