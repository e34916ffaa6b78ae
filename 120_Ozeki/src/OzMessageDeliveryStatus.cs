namespace Ozeki
{
    /// <summary>
    /// Where a message stands on its way to the recipient, from not yet submitted through
    /// submitted and delivered to viewed; the Partially* values are for messages sent in parts.
    /// </summary>
    public enum OzMessageDeliveryStatus : byte
    {
        [OzA_NiceTypeName("Not yet submitted")]
        NotYetSubmitted = 0,

        [OzA_NiceTypeName("Submitted")]
        Submitted = 1,

        [OzA_NiceTypeName("Submit failed")]
        SubmitFailed = 2,

        [OzA_NiceTypeName("Partially submitted")]
        PartiallySubmitted = 3,

        [OzA_NiceTypeName("Delivered")]
        Delivered = 4,

        [OzA_NiceTypeName("Partially delivered")]
        PartiallyDelivered = 5,

        [OzA_NiceTypeName("Delivery failed")]
        DeliveryFailed = 6,

        [OzA_NiceTypeName("Viewed")]
        Viewed = 7
    }
}
