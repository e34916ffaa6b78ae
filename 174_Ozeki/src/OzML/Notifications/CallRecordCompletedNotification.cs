/*
 * Carries the data sent when a call recording ends, whether or not it succeeded: the outcome, the
 * file URL, the length in seconds, the two parties and the call ID. The constructor copies each
 * argument into its property and sets NotificationName. Its type name, RecordCompleted, is the
 * same string RecordCompletedNotification uses; that class has the same fields apart from CallId.
 */
namespace Ozeki.OzML.Notifications
{
    [OzA_Api_NotificationDescription(NotificationType, "Sent when a recording is finished in a call regardless of success of the recording.", OzApi_CommandCategory.ThirdPartyCallControl)]
    public class CallRecordCompletedNotification : OzApi_CommandResultNotification
    {
        public const string NotificationType = "RecordCompleted";

        /// <summary>
        /// Each argument is stored as given, with url going to RecordURL, so conditions in the
        /// attribute texts, such as an empty URL after a failed recording, rest on the values the
        /// caller passes.
        /// </summary>
        public CallRecordCompletedNotification(bool success, string url, int duration, string caller, string callee, string callId)
        {
			NotificationName = NotificationType;
            Success = success;
            RecordURL = url;
            Duration = duration;
            Caller = caller;
            Callee = callee;
            CallId = callId;
        }

        [OzA_Api_Param("Success", "Set true if recording was successful. It is false if the call party voice cannot be detected or hung up before anything could be recorded.", "true")]
        public bool Success
        {
            get;
            set;
        }

        [OzA_Api_Param("Duration", "If recording was success, record duration is larger than 0, expressed in seconds.", "15")]
        public int Duration
        {
            get;
            set;
        }

        [OzA_Api_Param("RecordURL", "URL of the recorded file. It is empty if recording was not successfull", "http://pbx.example:7780/HttpRecordings/21d75202569941b5a9576babd030e55f.mp3")]
        public string RecordURL
        {
            get;
            set;
        }

        [OzA_Api_Param("Caller", "Caller extension party of the recorded conversation.", "100")]
        public string Caller
        {
            get;
            set;
        }

        [OzA_Api_Param("Callee", "Caller extension party of the recorded conversation.", "200")]
        public string Callee
        {
            get;
            set;
        }

        [OzA_Api_Param("CallId", "Call ID of the call that was recorded.", "535ab3")]
        public string CallId
        {
            get;
            set;
        }
    }
}
