/*
 * Declares enumerations shared by message handling and PBX code: outcomes of message submission,
 * SMS delivery, notification and processing stages, and PBX options for calls, queues, extensions,
 * recording and notifications. Many members carry OzA_NiceTypeName display labels, and some enums
 * also carry DataContract and EnumMember attributes for serialization. Members without explicit
 * values are numbered from zero in declaration order, so inserting or reordering members shifts
 * every numeric value stored for them.
 */
using OzPBXPluginAPI.Message;
using OzPBXPluginAPI.Message.SMS;
using System;
using System.Net.Mail;
using Ozeki.OzML.Messsage;

namespace OzPBXPluginAPI.Message
{
    /// <summary>
    /// Accepted is 0, so an unset ResultStatus field reads as Accepted.
    /// </summary>
    public enum ResultStatus
    {
        Accepted,
        Throttled,
        MessageQueueFull,
        Error,
        DestinationNotFound
    }
}
namespace OzPBXPluginAPI.Message.SMS
{
    /// <summary>
    /// Each member is a distinct power of two from 0x1 to 0x200, so states can be combined bitwise;
    /// for example Buffered | Enrouted is 0x4 | 0x8 = 0xC. No member equals 0, so a default
    /// DeliveryStatus has no name.
    /// </summary>
    [Flags]
    [System.Runtime.Serialization.DataContract]
    public enum DeliveryStatus
    {
        /// <summary>
        /// EnumMember without a Value serializes the member name, so renaming a member such as
        /// Successfull changes its serialized form.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Successfull = 0x1,
        [System.Runtime.Serialization.EnumMember]
        Rejected = 0x2,
        [System.Runtime.Serialization.EnumMember]
        Buffered = 0x4,
        [System.Runtime.Serialization.EnumMember]
        Enrouted = 0x8,
        [System.Runtime.Serialization.EnumMember]
        Expired = 0x10,
        [System.Runtime.Serialization.EnumMember]
        Deleted = 0x20,
        [System.Runtime.Serialization.EnumMember]
        Undeliverable = 0x40,
        [System.Runtime.Serialization.EnumMember]
        Scheduled = 0x80,
        [System.Runtime.Serialization.EnumMember]
        Unknown = 0x100,
        [System.Runtime.Serialization.EnumMember]
        Skipped = 0x200
    }
    /// <summary>
    /// Ozeki.PBX also declares a NotificationType with Email, SMS and Call, and the namespace in
    /// scope decides which one a reference resolves to.
    /// </summary>
    public enum NotificationType
    {
        OutGoingSms,
        RoutingNotification,
        SubmitNotification,
        DeliveryReport,
        IncomingSms
    }
    /// <summary>
    /// Unknown is 0 and is therefore the default value.
    /// </summary>
    public enum SmsProcessingStatus
    {
        Unknown,
        NoRouting,
        DriverAccepted,
        DriverNotAccepted,
        DriverSentSuccessfully,
        DriverSentWaitForDelivery,
        DriverSendingFailed,
        DriverSendingTerminated,
        DriverNotAcceptedLoopProtection,
        StoredWaitForSending,
        NotValidSms
    };
}
namespace Ozeki.PBX
{
    /// <summary>
    /// Values 0 to 3 are explicit, so they stay fixed even if members are reordered.
    /// </summary>
    public enum OzCallDirection
    {
        [OzA_NiceTypeName("Internal")]
        Internal = 0,
        [OzA_NiceTypeName("External")]
        External = 1,
        [OzA_NiceTypeName("Inbound")]
        Inbound = 2,
        [OzA_NiceTypeName("Outbound")]
        Outbound = 3
    }
    public enum OzCallQueueIntroPromptType
    {
        /// <summary>
        /// The serialized value is the string "0" or "1", matching each member's numeric value.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "0")]
        [OzA_NiceTypeName("Intro prompt file")]
        FILE = 0,
        [System.Runtime.Serialization.EnumMember(Value = "1")]
        [OzA_NiceTypeName("Intro prompt text")]
        TEXT = 1
    }
    /// <summary>
    /// The same three strategies appear in OzRingingStrategyType in a different order, so Random is
    /// 1 here and 2 there. Convert between the two enums by name, not by casting the number.
    /// </summary>
    public enum OzCallQueueRingingStrategyType
    {
        [OzA_NiceTypeName("Ring all")]
        RingAll,
        [OzA_NiceTypeName("Random")]
        Random,
        [OzA_NiceTypeName("Prioritized hunt")]
        PrioritisedHunt
    }
    public enum OzCallQueueTimeoutBehaviour
    {
        [OzA_NiceTypeName("Text-to-speech")]
        TextToSpeech,
        [OzA_NiceTypeName("Transfer the call")]
        BlindTransfer,
        [OzA_NiceTypeName("Send to voicemail")]
        SendToVoicemail
    }
    public enum OzEchoTestType
    {
        [OzA_NiceTypeName("Record and play")]
        RecordAndPlay,
        [OzA_NiceTypeName("Direct echo")]
        DirectEcho
    }
    /// <summary>
    /// OneDigit is 0, so the digit count is the value plus one; for example, FourDigits is 3 and
    /// means 4 digits.
    /// </summary>
    public enum OzExtensionNumberFormat
    {
        [OzA_NiceTypeName("N (1 digit)")]
        OneDigit,
        [OzA_NiceTypeName("NN (2 digits)")]
        TwoDigits,
        [OzA_NiceTypeName("NNN (3 digits)")]
        ThreeDigits,
        [OzA_NiceTypeName("NNNN (4 digits)")]
        FourDigits,
        [OzA_NiceTypeName("NNNNN (5 digits)")]
        FiveDigits,
        [OzA_NiceTypeName("NNNNNN (6 digits)")]
        SixDigits,
        [OzA_NiceTypeName("NNNNNNN (7 digits)")]
        SevenDigits,
        [OzA_NiceTypeName("NNNNNNNN (8 digits)")]
        EightDigits
    }
    public enum OzExtensionRegistrationState
    {
        NotFound,
        Configured,
        Registered
    }
    public enum OzGreetingMessageBehaviour
    {
        [OzA_NiceTypeName("No greeting")]
        None,
        [OzA_NiceTypeName("Text to speech")]
        TextToSpeech,
        [OzA_NiceTypeName("Recorded voice")]
        RecordedVoice,
        [OzA_NiceTypeName("Sound file")]
        SoundFile
    }
    /// <summary>
    /// CallerHungUp is 0, so a default OzGroupQueueResult reads as CallerHungUp, not Success.
    /// </summary>
    public enum OzGroupQueueResult
    {
        CallerHungUp,
        Success,
        MaximumQueueWaitTimeEarned,
        RingGroupNobodyAnswered
    }
    public enum OzNotificationMessageType
    {
        /// <summary>
        /// Each attribute supplies an event code, a title, a description and an urgency, and all
        /// six members use Low. The codes are not consecutive.
        /// </summary>
        [OzA_EventTypeAttribute("EV1001", "OutsideLine state has changed", "The state of the outside line has changed. ", Ozeki.PBX.OzNotificationUrgency.Low)]
        OutsideLineStateChanged,
        [OzA_EventTypeAttribute("EV1003", "Extension state has changed", "The state of the extension has changed. ", Ozeki.PBX.OzNotificationUrgency.Low)]
        ExtensionStateChanged,
        [OzA_EventTypeAttribute("EV1005", "New version is available", "New version is available. ", OzNotificationUrgency.Low)]
        NewVersionAvailable,
        [OzA_EventTypeAttribute("EV1006", "Login attempt failed", "Somebody had tried to login with wrong username/password combination. ", OzNotificationUrgency.Low)]
        FailedLoginAttempt,
        [OzA_EventTypeAttribute("EV1009", "Disk space is too low", "The hard drive free space is too low. ", OzNotificationUrgency.Low)]
        LowDiskSpace,
        [OzA_EventTypeAttribute("EV1010", "Security violation", "Sends a notification when a security violation occures. ", OzNotificationUrgency.Low)]
        SecurityViolation
    }
    public enum OzNotificationModeType
    {
        [OzA_NiceTypeName("No recording notification")]
        None,
        [OzA_NiceTypeName("Text-to-speech")]
        TextToSpeech,
        [OzA_NiceTypeName("Sound file")]
        SoundFile
    }
    /// <summary>
    /// The values rise with urgency: Low is 0, Middle is 1 and High is 2.
    /// </summary>
    public enum OzNotificationUrgency
    {
        Low,
        Middle,
        High
    }
    /// <summary>
    /// Top is 0 and Bottom is 1. IOzNumberingService.GetFirstAvailableID uses Bottom when no
    /// direction is given.
    /// </summary>
    public enum OzNumberAllocateDirection
    {
        Top,
        Bottom
    }
    public enum OzPbx_NatTraversalMethod
    {
        [OzA_NiceTypeName("STUN server")]
        STUN,
        [OzA_NiceTypeName("Manual")]
        Manual,
        [OzA_NiceTypeName("No NAT traversal")]
        No_Nat
    }
    /// <summary>
    /// MP3 is 0 and WAV is 1, the same as in OzVoiceMailFileFormatType; MP4 is 2 here only.
    /// </summary>
    public enum OzRecordingFormat
    {
        [OzA_NiceTypeName("MP3")]
        MP3,
        [OzA_NiceTypeName("WAV")]
        WAV,
        [OzA_NiceTypeName("MP4")]
        MP4
    }
    /// <summary>
    /// Any is 0, so an unset recording mode is the broadest one.
    /// </summary>
    public enum OzRecordingModeType
    {
        [OzA_NiceTypeName("Any")]
        Any,
        [OzA_NiceTypeName("Any extension")]
        AnyExtension,
        [OzA_NiceTypeName("Any outside line")]
        AnyOutsideLine,
        [OzA_NiceTypeName("Specific extension")]
        SpecificExtension,
        [OzA_NiceTypeName("Specific outside line")]
        SpecificOutsideLine,
        [OzA_NiceTypeName("Extension range")]
        ExtensionRange,
        [OzA_NiceTypeName("Caller ID")]
        CallerID,
        [OzA_NiceTypeName("Dialed number")]
        DialedNumber
    }
    public enum OzRingGroupType
    {
        [OzA_NiceTypeName("Standard ring group")]
        Standard,
        [OzA_NiceTypeName("Conference group")]
        Conference
    }
    /// <summary>
    /// This enum's order differs from OzCallQueueRingingStrategyType: PrioritisedHunt is 1 and
    /// Random is 2.
    /// </summary>
    public enum OzRingingStrategyType
    {
        [OzA_NiceTypeName("Ring all")]
        RingAll,
        [OzA_NiceTypeName("Prioritized hunt")]
        PrioritisedHunt,
        [OzA_NiceTypeName("Random")]
        Random
    }
    public enum OzUsedCallerIDType
    {
        [OzA_NiceTypeName("Primary phone number")]
        PrimaryPhoneNumber,
        [OzA_NiceTypeName("Specified caller ID")]
        SpecifiedCallerID,
        [OzA_NiceTypeName("Extension specified")]
        ExtensionSpecified
    }
    /// <summary>
    /// Shares MP3 = 0 and WAV = 1 with OzRecordingFormat but has no MP4 member.
    /// </summary>
    public enum OzVoiceMailFileFormatType
    {
        [OzA_NiceTypeName("MP3")]
        MP3,
        [OzA_NiceTypeName("WAV")]
        WAV
    }
}
#pragma warning restore CS1591
