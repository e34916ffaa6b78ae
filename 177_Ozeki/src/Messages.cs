/*
 * Declares two enums whose members carry OzA_NiceTypeName labels: a one-way or two-way message
 * type, and a set of status codes with readable error descriptions. The status members stand for
 * numeric codes, and the trailing comments record the code each member maps to. Explicit
 * assignments keep the numbers aligned where the sequence skips.
 */
namespace Ozeki{
    /// <summary>
    /// This enum has no access modifier, so it is internal and only this assembly can use it. Its
    /// labels give the hyphenated display form.
    /// </summary>
    enum OzClickatellMessageType {
        [OzA_NiceTypeName("One-Way")]
        OneWay,
        [OzA_NiceTypeName("Two-Way")]
        TwoWay
    };

    /// <summary>
    /// Values rely on implicit numbering: Success is 0 and each following member adds one until an
    /// explicit assignment. Casting a numeric status code to this enum therefore yields the
    /// matching member.
    /// </summary>
    public enum OzNexmoMessageStatus {
        [OzA_NiceTypeName("Success")]
        Success, // "0",
        [OzA_NiceTypeName("You have exceeded the submission capacity allowed on this account. Please wait and retry.")]
        Throttled, // "1",
        [OzA_NiceTypeName("Your request is incomplete and missing some mandatory parameters.")]
        MissingParams, // "2",
        [OzA_NiceTypeName("The value of one or more parameters is invalid.")]
        InvalidParams, // "3",
        [OzA_NiceTypeName("The api_key / api_secret you supplied is either invalid or disabled.")]
        InvalidCredentials, // "4",
        [OzA_NiceTypeName("There was an error processing your request in the Platform.")]
        InternalError, // "5",
        [OzA_NiceTypeName("The Platform was unable to process your request. For example, due to an unrecognised prefix for the phone number.")]
        InvalidMessage, // "6",
        [OzA_NiceTypeName("The number you are trying to submit to is blacklisted and may not receive messages.")]
        NumberBarred, // "7",
        [OzA_NiceTypeName("The api_key you supplied is for an account that has been barred from submitting messages.")]
        PartnerAccountBarred, // "8",
        [OzA_NiceTypeName("Your pre-paid account does not have sufficient credit to process this message.")]
        PartnerQuotaExceeded, // "9",
        [OzA_NiceTypeName("This account is not provisioned for REST submission, you should use SMPP instead.")]
        AccountRestNotEnabled = 11, // 11
        [OzA_NiceTypeName("The length of udh and body was greater than 140 octets for a binary type SMS request.")]
        MessageTooLong, // "12",
        [OzA_NiceTypeName("Message was not submitted because there was a communication failure.")]
        CommFailed, // "13",
        [OzA_NiceTypeName("Message was not submitted due to a verification failure in the submitted signature.")]
        InvalidSignature, // "14",
        [OzA_NiceTypeName("Due to local regulations, the SenderID you set in from in the request was not accepted. Please check the Global messaging section.")]
        IllegalSender, // "15",
        [OzA_NiceTypeName("The value of ttl in your request was invalid.")]
        InvalidTTL, // "16",
        [OzA_NiceTypeName("Your request makes use of a facility that is not enabled on your account.")]
        FacilityNotAllowed = 19, // "19",
        [OzA_NiceTypeName("The value of message-class in your request was out of range. See https://en.wikipedia.org/wiki/Data_Coding_Scheme.")]
        InvalidMessageClass, // "20",
        [OzA_NiceTypeName("You did not include https in the URL you set in callback.")]
        BadCallback = 23, // "23",
        [OzA_NiceTypeName("The phone number you set in to is not in your pre-approved destination list. To send messages to this phone number, add it using Nexmo Dashboard.")]
        NonWhiteListedDest = 29, // "29",
        [OzA_NiceTypeName("The phone number you supplied in the to parameter of your request was either missing or invalid.")]
        InvalidMsisdnParam = 34 // "34"
    };
}
