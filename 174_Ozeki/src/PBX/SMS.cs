using Ozeki.VoIP;
using Ozeki;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ozeki.PBX
{
    /// <summary>
    /// Provides constants of known message types.
    /// </summary>
    public class MessageTypes
    {
        /// <summary>
        /// Instant message.
        /// </summary>
        public const string InstantMessage = "Message";
        /// <summary>
        /// Email message.
        /// </summary>
        public const string Email = "Email";
        /// <summary>
        /// SMS message.
        /// </summary>
        public const string SMS = "SMS";
        /// <summary>
        /// Delivery or read report.
        /// </summary>
        public const string Report = "Report";

        /// <summary>
        /// Collects the value of every public constant, so a new constant added to this class
        /// becomes a message type automatically.
        /// </summary>
        public static List<string> GetMessageTypes()
        {
            Type t = typeof(MessageTypes);
            FieldInfo[] fieldList = t.GetFields();
            List<string> result = new List<string>();
            foreach (var field in fieldList)
            {
                if (field.IsLiteral)
                {
                    var value = (string)field.GetValue(t);
                    result.Add(value);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Describes a report message, read or delivery receipt.
    /// </summary>
    public class OzReportMessage : Message
    {
        /// <summary>
        /// Initializes a new instance of the OzReportMessage class.
        /// </summary>
        /// <param name="source">The source extension of the messages.</param>
        /// <param name="callbackId">CallbackID</param>
        /// <param name="status">Status</param>
        /// <param name="recipient">The destination extension of the message. If it is not set, then messages avilable for all destinations.</param>
        public OzReportMessage(IExtensionBase source, string callbackId, bool status = false, string recipient = null)
            : base(source, recipient, "")
        {
            // The body is always empty, because a report carries only its status and callback ID.
            this.CallbackId = callbackId;
            this.Status = status;
            this.MessageType = MessageTypes.Report;
        }

        /// <summary>
        /// Initializes a new instance of the OzReportMessage class.
        /// </summary>
        /// <param name="id">Identifier of the new message.</param>
        /// <param name="source">The source extension of the messages.</param>
        /// <param name="callbackId">CallbackID</param>
        /// <param name="status">Status</param>
        /// <param name="recipient">The destination extension of the message. If it is not set, then messages avilable for all destinations.</param>
        public OzReportMessage(string id, IExtensionBase source, string callbackId, bool status = false, string recipient = null)
            : base(source, recipient, "")
        {
            this.ID = id;
            this.CallbackId = callbackId;
            this.Status = status;
            this.MessageType = MessageTypes.Report;
        }

        /// <summary>
        /// Gets or sets the Status.
        /// </summary>
        public bool Status { get; protected set; }

        /// <summary>
        /// Gets or sets the CallbackId.
        /// </summary>
        public string CallbackId { get; private set; }
    }

    /// <summary>
    /// Describes a submit message.
    /// </summary>
    public class OzSubmitMessage : OzReportMessage
    {
        /// <summary>
        /// Initializes a new instance of the OzSubmitMessage class.
        /// </summary>
        /// <param name="source">The source extension of the messages.</param>
        /// <param name="callbackId">CallbackID</param>
        /// <param name="recipient">The destination extension of the message. If it is not set, then messages avilable for all destinations.</param>
        /// <param name="status">Status</param>
        public OzSubmitMessage(IExtensionBase source, string callbackId, string recipient = null, bool status = false)
            : base(source, callbackId, status, recipient)
        { }

        /// <summary>
        /// Initializes a new instance of the OzSubmitMessage class.
        /// </summary>
        /// <param name="id">Identifier of the new message.</param>
        /// <param name="source">The source extension of the messages.</param>
        /// <param name="callbackId">CallbackID</param>
        /// <param name="recipient">The destination extension of the message. If it is not set, then messages avilable for all destinations.</param>
        /// <param name="status">Status</param>
        public OzSubmitMessage(string id, IExtensionBase source, string callbackId, string recipient = null, bool status = false)
            : base(source, callbackId, status, recipient)
        {
            // The base constructor runs without the id, so the message ID is set only afterwards.
            this.ID = id;
        }
    }
}
