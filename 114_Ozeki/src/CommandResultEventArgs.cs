/*
 * Event argument types that carry an API command result or a notification to event handlers.
 * CommandResultEventArgs is read-only after construction, and its constructors chain so each
 * longer one sets one more property on top of the shorter one.
 */
using System;

namespace Ozeki {
    public class CommandResultEventArgs : EventArgs {
        public OzApi_CommandResultStandard CommandResult { get; private set; }
        public string To { get; private set; }
        public bool BackPressed { get; private set; }

        public CommandResultEventArgs(OzApi_CommandResultStandard result) {
            CommandResult = result;
        }

        public CommandResultEventArgs(OzApi_CommandResultStandard result, string to)
            : this(result) {

            this.To = to;
        }

        public CommandResultEventArgs(OzApi_CommandResultStandard result, string to, bool backpressed)
            : this(result, to) {

            BackPressed = backpressed;
        }
    }

    public class NotificationEventArgs : EventArgs {
        public NotificationEventArgs(OzApi_CommandResult notification, string to) {
            Notification = notification;
            To = to;
        }

        public OzApi_CommandResult Notification { get; private set; }

        /// <summary>
        /// Unlike Notification, this and To have public setters, so they can still be changed after
        /// the object is built.
        /// </summary>
        public string ResponseOzML { get; set; }
        public string To { get; set; }
    }
}
