namespace Ozeki
{
    /// <summary>Connection reliability.</summary>
    public enum OzConnectionReliability : byte
    {
        /// <summary>Hopeless</summary>
        [OzA_NiceTypeName("Hopeless")]
        Hopeless,

        /// <summary>Long delay</summary>
        [OzA_NiceTypeName("Long delay")]
        DeliverySeemsPossibleWithSignificantDelay,

        /// <summary>Safely contactable</summary>
        [OzA_NiceTypeName("Short delay")]
        DeliverySeemsPossibleWithShortDelay,

        /// <summary>Immediate delivery</summary>
        [OzA_NiceTypeName("Immediately")]
        DeliverySeemsPossibleImmediately,
        [OzA_NiceTypeName("Unknown")]
        Unknown,
        [OzA_NiceTypeName("None")]
        None,
        [OzA_NiceTypeName("Connected")]
        Connected,
        [OzA_NiceTypeName("During connection setup")]
        DuringConnectionSetup,
        [OzA_NiceTypeName("Unreliable")]
        UnReliable,
        [OzA_NiceTypeName("Questionable")]
        Questionable,
        [OzA_NiceTypeName("Reliable")]
        Reliable,
        [OzA_NiceTypeName("Very reliable")]
        VeryReliable,
        [OzA_NiceTypeName("Permanent")]
        Permanent,
        [OzA_NiceTypeName("Assume disconnected")]
        AssumeDisconnected
    }
}
