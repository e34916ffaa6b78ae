/*
 * Event argument types for passing on a previous notification with its source name, and for
 * reporting a status change of an extension.
 */
using System;

namespace Ozeki.PBX
{
    public class OzPreviousNotificationMessage : EventArgs
    {
        public OzNotificationMessage NotificationMessage { get; private set; }

        public string SourceName { get; private set; }

        /// <summary>
        /// Private so every instance from outside goes through the constructor that sets both
        /// values.
        /// </summary>
        private OzPreviousNotificationMessage() { }

        public OzPreviousNotificationMessage(string sourceName, OzNotificationMessage message)
        {
            SourceName = sourceName;
            NotificationMessage = message;
        }
    }

    public class OzStateChangedEventArgs : EventArgs
    {
        public string Status { get; private set; }

        public string ExtensionId { get; private set; }

        /// <summary>
        /// Values are stored as given, null included.
        /// </summary>
        public OzStateChangedEventArgs(string status, string extensionId)
        {
            Status = status;
            ExtensionId = extensionId;
        }
    }
}
