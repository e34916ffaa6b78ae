/*
 * Maps the six message folders between enum values, lowercase API names and queues reached through
 * user.Msg.Qm. ToApiName and TryParseFolder use the same six names, so a parsed name converts back
 * to the same string. IsOutgoingWithStatus selects the four outgoing folders. AllFolders lists all
 * six in a fixed order.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.HttpApiV2.Models
{
    public static class OzMessageFolderExtensions
    {
        /// <summary>
        /// Undefined enum values, such as an out-of-range cast integer, fall back to "inbox"
        /// instead of throwing.
        /// </summary>
        public static string ToApiName(this OzMessageFolder folder)
            => folder switch
            {
                OzMessageFolder.Inbox => "inbox",
                OzMessageFolder.Outbox => "outbox",
                OzMessageFolder.Postponed => "postponed",
                OzMessageFolder.Sent => "sent",
                OzMessageFolder.NotSent => "notsent",
                OzMessageFolder.Deleted => "deleted",
                _ => "inbox"
            };

        /// <summary>
        /// Inbox, Deleted and any undefined value return false.
        /// </summary>
        public static bool IsOutgoingWithStatus(this OzMessageFolder folder)
            => folder
                is OzMessageFolder.Outbox
                or OzMessageFolder.Postponed
                or OzMessageFolder.Sent
                or OzMessageFolder.NotSent;

        /// <summary>
        /// Any value outside the six falls back to the inbox queue, matching ToApiName. Deleted
        /// maps to OzQType.Deleted.
        /// </summary>
        public static OzQueue GetQueue(this OzMessageFolder folder, OzC user)
        {
            // Checked first, so a null user throws ArgumentNullException here instead of failing
            // inside the switch.
            ArgumentNullException.ThrowIfNull(user);

            return folder switch
            {
                OzMessageFolder.Inbox => user.Msg.Qm.In,
                OzMessageFolder.Outbox => user.Msg.Qm.GetQueueByType(OzQType.Out),
                OzMessageFolder.Postponed => user.Msg.Qm.GetQueueByType(OzQType.Out_Submit_Postponed),
                OzMessageFolder.Sent => user.Msg.Qm.GetQueueByType(OzQType.Out_Submit_Accepted),
                OzMessageFolder.NotSent => user.Msg.Qm.GetQueueByType(OzQType.Out_Submit_Rejected),
                OzMessageFolder.Deleted => user.Msg.Qm.GetQueueByType(OzQType.Deleted),
                _ => user.Msg.Qm.In
            };
        }

        public static bool TryParseFolder(string raw, out OzMessageFolder folder)
        {
            // Assigned before the switch because the default arm never sets folder, and an out
            // parameter must be set on every path. Callers therefore see Inbox when parsing fails.
            folder = OzMessageFolder.Inbox;

            // Unlike TryParseView, blank input is a failure here and does not select a default.
            if (string.IsNullOrWhiteSpace(raw))
                return false;

            // Case and surrounding spaces are ignored, so " Sent " parses to Sent.
            var value = raw.Trim().ToLowerInvariant();

            return value switch
            {
                "inbox" => SetFolder(OzMessageFolder.Inbox, out folder),
                "outbox" => SetFolder(OzMessageFolder.Outbox, out folder),
                "postponed" => SetFolder(OzMessageFolder.Postponed, out folder),
                "sent" => SetFolder(OzMessageFolder.Sent, out folder),
                "notsent" => SetFolder(OzMessageFolder.NotSent, out folder),
                "deleted" => SetFolder(OzMessageFolder.Deleted, out folder),
                _ => false
            };
        }

        /// <summary>
        /// Lets a switch expression arm assign the out parameter and yield true in a single
        /// expression.
        /// </summary>
        private static bool SetFolder(OzMessageFolder value, out OzMessageFolder target)
        {
            target = value;
            return true;
        }

        /// <summary>
        /// Lists the six folders in the same order that ToApiName and GetQueue handle them.
        /// </summary>
        public static readonly IReadOnlyList<OzMessageFolder> AllFolders =
        [
            OzMessageFolder.Inbox,
            OzMessageFolder.Outbox,
            OzMessageFolder.Postponed,
            OzMessageFolder.Sent,
            OzMessageFolder.NotSent,
            OzMessageFolder.Deleted
        ];
    }
}
