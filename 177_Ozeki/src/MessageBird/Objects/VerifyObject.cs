/*
 * Defines verification states and voice choices. Their EnumMember attributes give the lowercase
 * wire strings, such as "verified", for serializers that honor them.
 */
using System.Runtime.Serialization;

namespace MessageBird.Objects
{
    public enum VerifyStatus
    {
        [EnumMember(Value = "sent")]
        Sent,
        [EnumMember(Value = "verified")]
        Verified,
        [EnumMember(Value = "active")]
        Active,
        [EnumMember(Value = "expired")]
        Expired,
        [EnumMember(Value = "failed")]
        Failed
    }

    public enum Voice
    {
        [EnumMember(Value = "male")]
        Male,
        [EnumMember(Value = "female")]
        Female
    }
}
