/*
 * Notification queued for later display, serialized through its data members so the persistent
 * store can save it; by default it lasts seven days and needs no acknowledgement.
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

        [DataMember]
        public string TargetUser { get; set; }

        /// <summary>
        /// Compared with the current time when users log in; entries already past it are deleted
        /// without being shown.
        /// </summary>
        [DataMember]
        public DateTime ValidUntil { get; set; }

        [DataMember]
        public bool RequiresAcknowledgement { get; set; }

        public OzPendingNotification()
        {
            RequiresAcknowledgement = false;
            ValidUntil = OzDateTime.Now.AddDays(7d);
        }
    }
}
