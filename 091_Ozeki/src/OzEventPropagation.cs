namespace Ozeki
{
    /// <summary>
    /// Event propagation.
    /// </summary>
    public enum OzEventPropagation : byte
    {
        /// <summary>Stop event propagation.</summary>
        [OzA_NiceTypeName("Kill")]
        Kill = 0x00,
        /// <summary>Continue event propagation.</summary>
        [OzA_NiceTypeName("Continue")]
        Continue = 0x01
    }
}
