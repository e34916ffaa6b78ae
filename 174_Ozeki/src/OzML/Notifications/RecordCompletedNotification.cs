/*
 * Carries the data sent when a recording finishes, whether or not it succeeded: the outcome, the
 * file URL, the length in seconds and the two parties. It shares the RecordCompleted type name
 * with CallRecordCompletedNotification, so a receiver cannot tell the two apart by name alone;
 * only the other one adds a CallId.
 */
namespace Ozeki.OzML.Notifications
{
    [OzA_Api_NotificationDescription(NotificationType, "Sent when a recording is finished regardless of success of the recording.", OzApi_CommandCategory.ThirdPartyCallControl)]
    public class RecordCompletedNotification : OzApi_CommandResultNotification
    {
        public const string NotificationType = "RecordCompleted";

        /// <summary>
        /// Each argument is copied into the matching property, with url going to RecordURL.
        /// Conditions described in the attribute texts depend on the values the caller passes.
        /// </summary>
        public RecordCompletedNotification(bool success, string url, int duration, string caller, string callee)
        {
			NotificationName = NotificationType;
            Success = success;
            RecordURL = url;
            Duration = duration;
            Caller = caller;
            Callee = callee;
        }

        [OzA_Api_Param("Success", "Set true if recording was successful. It is false if the call party voice cannot be detected or hung up before anything could be recorded.",  "true")]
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
    }
}
