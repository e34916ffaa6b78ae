/*
 * Defines the notifications the API sends for a GoTo command, an alarm send result, a connected
 * outgoing call, a finished call, DTMF input and an incoming call. Each class hides the base
 * NotificationType with its own constant and copies it into NotificationName, so the name in the
 * describing attribute always matches the one sent. Notifications built from a call take the call
 * leg ID, caller ID and dialed number from that call. The OzA_Api_Param attributes describe each
 * field with a sample value.
 */
using Ozeki.VoIP;

namespace Ozeki.OzML.Notifications;

[OzA_Api_NotificationDescription(NotificationType, "Sent when the GoTo command is called.", OzApi_CommandCategory.Misc)]
public class GoToNotification : OzApi_CommandResultNotification
{
    public new const string NotificationType = "GoTo";

    /// <summary>
    /// Carries no fields beyond its name.
    /// </summary>
    public GoToNotification()
    {
        NotificationName = NotificationType;
    }
}

/// <summary>
/// Reports whether an alarm notification call succeeded. The alarm fields are copied as given, and
/// the call fields come from the API extension's own call.
/// </summary>
[OzA_Api_NotificationDescription(NotificationType, "Sent after the alarm notification was successfully sent.", OzApi_CommandCategory.Misc)]
public class AlarmSendResultNotification : OzApi_CommandResultNotification
{
    public new const string NotificationType = "AlarmSent";

    [OzA_Api_Param("CallLegID", "ID of the call between the API extension and another extension.", "2412ef", false, false)]
    public string CallLegID { get; set; }
    [OzA_Api_Param("Callee", "Extension who answered the call.", "100", false, false)]
    public string Callee { get; set; }
    [OzA_Api_Param("ApiExtension", "ID of the API extension who initiated the call.", "200", false, false)]
    public string ApiExtension { get; set; }
    [OzA_Api_Param("AccountNumber", "Account number, which contains 4 digit.", "1234", true, false)]
    public string AccountNumber { get; set; }
    [OzA_Api_Param("EventQualifier", "Event qualifier", "NewEvent", false, false)]
    public string EventQualifier { get; set; }
    [OzA_Api_Param("EventCode", "The event code", "401", true, false)]
    public string EventCode { get; set; }
    [OzA_Api_Param("PartitionNumber", "Group or partition number", "1", false, false)]
    public string PartitionNumber { get; set; }
    [OzA_Api_Param("ZoneNumber", "Zone number", "10", false, false)]
    public string ZoneNumber { get; set; }
    [OzA_Api_Param("Success", "Set to true if was alarm notification sucessful.", "true", true, false)]
    public bool Success { get; set; }
    [OzA_Api_Param("ErrorReason", "Error message if alarm notification sending was failed.", "", true, false)]
    public string ErrorReason { get; set; }

    /// <summary>
    /// The API extension placed the call, so its ID is the caller ID and the callee is the number
    /// it dialed. ErrorReason is passed through unchanged whatever Success is.
    /// </summary>
    public AlarmSendResultNotification(ICall call, string accountNumber, string eventQualifier, string eventCode, string partitionNumber, string zoneNumber, bool success, string errorReason)
    {
        NotificationName = NotificationType;
        CallLegID = call.CallID;
        ApiExtension = call.DialInfo.CallerID;
        Callee = call.DialInfo.Dialed;
        AccountNumber = accountNumber;
        EventQualifier = eventQualifier;
        EventCode = eventCode;
        PartitionNumber = partitionNumber;
        ZoneNumber = zoneNumber;
        Success = success;
        ErrorReason = errorReason;
    }
}


/// <summary>
/// Carries the same three call fields as the alarm result, for an API-initiated call that was
/// answered.
/// </summary>
[OzA_Api_NotificationDescription(NotificationType, "Sent after a call command issued with an API extension, and when the outgoing call is answered.", OzApi_CommandCategory.Misc)]
public class CallConnectedNotification : OzApi_CommandResultNotification
{
    public new const string NotificationType = "CallConnected";

    [OzA_Api_Param("CallLegID", "ID of the call between the API extension and another extension.", "2412ef", false, false)]
    public string CallLegID { get; set; }
    [OzA_Api_Param("Callee", "Extension who answered the call.", "100", false, false)]
    public string Callee { get; set; }
    [OzA_Api_Param("ApiExtension", "ID of the API extension who initiated the call.", "200", false, false)]
    public string ApiExtension { get; set; }

    /// <summary>
    /// This is the leg started by the API extension, so DialInfo.CallerID is the API extension and
    /// Dialed is the side that answered.
    /// </summary>
    public CallConnectedNotification(ICall call)
    {
        NotificationName = NotificationType;
        CallLegID = call.CallID;
        ApiExtension = call.DialInfo.CallerID;
        Callee = call.DialInfo.Dialed;
    }
}

/// <summary>
/// Reports the end of a call created by a blind transfer, with both party IDs and, when given, the
/// talk duration.
/// </summary>
[OzA_Api_NotificationDescription(NotificationType, "Sent after the call created after the blind transfer has ended.", OzApi_CommandCategory.Misc)]
public class CallFinishedNotification : OzApi_CommandResultNotification
{
    public new const string NotificationType = "CallFinished";

    [OzA_Api_Param("CallId", "ID of the finished call", "2412ef", false, false)]
    public string CallId { get; set; }
    [OzA_Api_Param("CallerId", "ID of the caller", "100", false, false)]
    public string CallerId { get; set; }
    [OzA_Api_Param("CalleeId", "ID of the callee", "101", false, false)]
    public string CalleeId { get; set; }
    [OzA_Api_Param("Duration", "The talk duration of the call", "00:15", false, false)]
    public string Duration { get; set; }

    /// <summary>A call that ended without talk (e.g. a failed transfer): no duration.</summary>
    public CallFinishedNotification(string callId, string callerId, string calleeId)
        : this(callId, callerId, calleeId, null)
    {
    }

    /// <summary>
    /// Stores every value as given. Duration is null when the shorter constructor is used.
    /// </summary>
    public CallFinishedNotification(string callId, string callerId, string calleeId, string duration)
    {
        NotificationName = NotificationType;
        CallId = callId;
        CallerId = callerId;
        CalleeId = calleeId;
        Duration = duration;
    }
}

/// <summary>
/// Carries DTMF digits collected by a running UserInput command.
/// </summary>
[OzA_Api_NotificationDescription(NotificationType, "Sent when the other extension sent DTMF digit or digits while a UserInput command is running. The target URL is set in that command.", OzApi_CommandCategory.Misc)]
public class DtmfNotification : OzApi_CommandResultNotification
{
    public new const string NotificationType = "DtmfEntered";

    [OzA_Api_Param("DtmfDigits", "DTMF digit or digits sent by the other extension", "1122", false, false)]
    public string DtmfDigits { get; set; }
    [OzA_Api_Param("CallLegID", "ID of the API extension call to which the DTMF digits are sent to.", "2412ef", false, false)]
    public string CallLegID { get; set; }
    [OzA_Api_Param("ApiExtension", "ID of the API extension who received the DTMF digits.", "200", false, false)]
    public string ApiExtension { get; set; }
    [OzA_Api_Param("DialedNumber", "Dialed number in call.", "200", false, false)]
    public string DialedNumber { get; set; }
    [OzA_Api_Param("CallerId", "ID of the caller in the call.", "200", false, false)]
    public string CallerId { get; set; }

    /// <summary>
    /// Outside a PBX context only NotificationName and DtmfDigits are set, and the call fields stay
    /// null.
    /// </summary>
    public DtmfNotification(string dtmfDigits, OzApi_Context context)
    {
        NotificationName = NotificationType;
        DtmfDigits = dtmfDigits;

        // Call specific params are filled only if this notification is sent during a call.
        if (context is OzApi_ContextPbx pbxContext)
        {
            var call = pbxContext.Call;
            var apiExtension = pbxContext.ApiExtensionId;
            CallLegID = call.CallID;
            ApiExtension = apiExtension;
            CallerId = call.DialInfo.CallerID;
            DialedNumber = call.DialInfo.Dialed;
        }
    }
}


/// <summary>
/// Sent when another extension rings an API extension.
/// </summary>
[OzA_Api_NotificationDescription(NotificationType, "Sent when an extension calls an API extension. The target URL is set in the HTTP API configuration.", OzApi_CommandCategory.Misc)]
public class IncomingCallNotification : OzApi_CommandResultNotification
{
    public new const string NotificationType = "IncomingCall";

    [OzA_Api_Param("CallLegID", "ID of the ringing call between the API extension and another extension.", "2412ef", false, false)]
    public string CallLegID { get; set; }
    [OzA_Api_Param("Caller", "Extension who called the API extension.", "100", false, false)]
    public string Caller { get; set; }
    [OzA_Api_Param("ApiExtension", "ID of the API extension who has been called.", "200", false, false)]
    public string ApiExtension { get; set; }

    /// <summary>
    /// The callee argument is stored as ApiExtension, because the API extension is the party being
    /// called.
    /// </summary>
    public IncomingCallNotification(string callLegId, string caller, string callee)
    {
        NotificationName = NotificationType;
        CallLegID = callLegId;
        Caller = caller;
        ApiExtension = callee;
    }
}
