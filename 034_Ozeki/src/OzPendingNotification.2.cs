/*
 * Serializable notification record stored by OzFeatureTrayIcon. It holds a title, icon and message
 * for display, an optional target user and an expiry time.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzPendingNotification", Namespace = "Ozeki")]
    public class OzPendingNotification : OzManagedItem
    {
        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Icon { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Null or empty means every user. Otherwise it must equal the logging-in UserID exactly
        /// for the notification to be replayed.
        /// </summary>
        [DataMember]
        public string TargetUser { get; set; }

        /// <summary>
        /// Once this time has passed, the record is deleted by the cleanup that runs at the next
        /// login replay.
        /// </summary>
        [DataMember]
        public System.DateTime ValidUntil { get; set; }

        /// <summary>
        /// NOT FUNCTIONAL!
        /// Set true is the message requires confirmation. (recommended: custom app.)
        /// </summary>
        [DataMember]
        public bool RequiresAcknowledgement { get; set; }

        public OzPendingNotification()
        {
            RequiresAcknowledgement = false;
            // Default lifetime: seven days from construction, measured with OzDateTime.Now.
            ValidUntil = OzDateTime.Now.AddDays(7);
        }
    }
}
