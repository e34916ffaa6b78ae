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
        DeliverySeemsPossibleImmediately
    }
}
