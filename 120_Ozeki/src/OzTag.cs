using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ozeki {
    /// <summary>
    /// The list of tags that are standard in Ozeki. It is not strictly necessary
    /// to use the constants in this class for tags. For example in OzMessageChat,
    /// the Tags's ID also is the primary key in the database. With those, it is
    /// advisable to use the constants in this class. Under normal circumstances
    /// custom tag names should either not conflict with an item in this class, or
    /// should be prefixed with a provider name, or simply a "Custom" or "REG"
    /// (for regular) suffix. For example, when adding an HTTP body tag for an HTTP
    /// publisher, the tag name should be something like "HttpPostBody" as this way
    /// the tag belongs to the Http publisher and its name does not conflict with any
    /// tag provided with Ozeki.
    /// </summary>
    public static class OzTag {
        #region OzMessage
        /// <summary>
        /// "ID" This is an integer value representing the record (also known as a primary key).
        /// In OzMessageChat it is also used as unique message identifier.
        /// </summary>
        public const string ID = "ID";

        /// <summary>
        /// Holds the HTTP session a message is tied to. It sits among the record keys, so a custom
        /// tag should not reuse this name.
        /// </summary>
        public const string HttpSession = "HttpSession";

        /// <summary>
        /// "ResponseToID" Specify an ID to link the current message as a response to a previous one.
        /// </summary>
        public const string ResponseToMessageID = "ResponseToID";

        /// <summary>
        /// "ReplaceIfPresent"  Specify username:password pair
        /// E.g.: &lt;Tag Name="ReplaceIfPresent"&gt;username:password&lt;/Tag&gt;
        /// </summary>
        public const string ReplaceIfPresent = "ReplaceIfPresent";
        /// <summary>
        /// "RemoteEndpoint" The remote endpoint string. In the form of {ip}:{port}.
        /// </summary>
        public const string RemoteEndpoint = "RemoteEndpoint";

		/// <summary>
		/// "BULK" Indicates that this message group is a BULK message, and must be
		/// routed according to different rules.
		/// </summary>
		public const string BULK = "BULK";

		/// <summary>
		/// "SerializedData" The SerializedData tag holds a serialized version of the OzMessage.
		/// </summary>
		public const string SerializedData = "SerializedData";

		/// <summary>
		/// "ItemID" The ItemID of the subsystem associated with this message.
		/// </summary>
		public const string ItemID = "ItemID";

		/// <summary>
		/// "ItemInfo" The ItemInfo of the subsystem associated with this message.
		/// </summary>
		public const string ItemInfo = "ItemInfo";

		/// <summary>
		/// "Text in compatbile systems, maps to MessageText.
		/// </summary>
		public const string Text = "Text";

        /// <summary>
        /// "Ignore" If an 'Ignore' tag is added, it will be unset when messages are added into the database.
        /// </summary>
        public const string Ignore = "Ignore";

        /// <summary>
        /// "ToConnection" The connection which a message should be delivered to, for example: SERIAL_PORT,GATEWAY1.
        /// </summary>
        public const string ToConnection = "ToConnection";

        /// <summary>
        /// "ToConnectionOriginal" The connection which a message was originally destined to.
        /// </summary>
        public const string ToConnectionOriginal = "ToConnectionOriginal";

        /// <summary>
        /// "FromConnection" The connection which a message has came from, for example:  SERIAL_PORT,GATEWAY1.
        /// </summary>
        public const string FromConnection = "FromConnection";

        /// <summary>
        /// "FromConnectionOriginal" The original connection that the message arrived from.
        /// </summary>
        public const string FromConnectionOriginal = "FromConnectionOriginal";

        /// <summary>
        /// "To" The recipient address. Used in e-mails, or chat systems.
        /// </summary>
		[OzA_TagExample(To,
            Description = "The recipient address.", Example = "john.smith@mail.example")]
		public const string To = "To";

		/// <summary>
		/// "ToName" The recipient name
		/// </summary>
		[OzA_TagExample(To,
			Description = "The recipient name", Example = "John Smith")]
		public const string ToName = "ToName";

		/// <summary>
		/// "ToAddress" The recipient address
		/// </summary>
		[OzA_TagExample(ToAddress,
			Description = "The recipient address", Example = "john@company.example")]
		public const string ToAddress = "ToAddress";

        /// <summary>
        /// "ToAddressOriginal" Contains the original recipient address.
        /// </summary>
        public const string ToAddressOriginal = "ToAddressOriginal";

		/// <summary>
		/// "ToStation" Identifies the station that this message is headed to. The station 
		/// information can be used to statically route messages, if the driver allows the
		/// control of routing messages via stations. Each driver will select what 'stations'
		/// are provided, and which ones can be targeted.
		/// 
		/// An example of a static station routing is an email, where the recipient address
		/// is predetermined, but the source of the email for example can come from a web
		/// form, or via a REST request, rather than via an email server.
		/// </summary>
		public const string ToStation = "ToStation";

		/// <summary>
		/// "ToStationOriginal" Contains the original station that this message was destined to.
		/// </summary>
		public const string ToStationOriginal = "ToStationOriginal";

		/// <summary>
		/// "From" The sender address. Used in e-mails, or chat systems.
		/// </summary>
		[OzA_TagExample(From,
            Description = "The sender address", Example = "george.taylor@mail.example")]
		public const string From = "From";

		/// <summary>
		/// "FromName" The sender name
		/// </summary>
		[OzA_TagExample(From,
			Description = "The sender name", Example = "George Taylor")]
		public const string FromName = "FromName";

		/// <summary>
		/// "FromAddress" The sender address
		/// </summary>
		[OzA_TagExample(FromAddress,
			Description = "The sender address", Example = "john@company.example")]
		public const string FromAddress = "FromAddress";

        /// <summary>
        /// "FromAddressOriginal" Contains the original sender address, which may be different from what is in Tag 'FromAddress'.
        /// </summary>
        public const string FromAddressOriginal = "FromAddressOriginal";

		/// <summary>
		/// "FromStation" Identifies the station that this message came from. The station 
		/// information can be used to grant or deny, or dynamically route messages from
		/// specific items. Stations are predefined locations, and the set of stations
		/// available for a given driver can be retrieved via the driver's API.
		/// 
		/// An example of a static station is an email, which is associated with a predefined
		/// address. As such, messages coming from that email account should always be
		/// associated with the correct station, so that for example they can be denied if
		/// the administrator wishes to do so.
		/// </summary>
		public const string FromStation = "FromStation";

		/// <summary>
		/// "FromStationOriginal" Contains the original station that this message was associated with.
		/// </summary>
		public const string FromStationOriginal = "FromStationOriginal";

		/// <summary>
		/// "Subscription" The person who is subscribing or unsubscribing from a service.
		/// </summary>
		public const string Subscription = "Subscription";     // The person who is subscribing or unsubscribing from a service

		/// <summary>
		/// "Source" Arbitrary source data. This may be used internally by subsystems or extended functionality,
		/// and should be consumed within a given context.
		/// </summary>
        public const string Source = "Source";

		/// <summary>
		/// "AI_MaxCompletionTokens" Commonly used by LLMs, this tag specifies the maximum tokens
		/// for a conversation.
		/// </summary>
		public const string AI_MAX_COMPLETION_TOKENS = "AI_MaxCompletionTokens";
		#endregion

		#region Attached Files
		/// <summary>
		/// Prefix for attachment tag names. The Attachment* constants below are suffixes, and the
		/// code shown never joins them to the prefix. If a joining rule is added, keep these
		/// suffixes stable, because stored tags written with the old names would stop matching.
		/// </summary>
		public const string PrefixAttachment = "Attachment";
        /// <summary>
        /// Suffix naming the attachment's unique identifier. "UID" is short and general, so keep it
        /// joined to the prefix; on its own it could clash with custom tag names.
        /// </summary>
        public const string AttachmentUid = "UID";
        /// <summary>
        /// Suffix naming the attachment's file path. Do not confuse it with
        /// TAG_ATTACHMENT_PATH_PREFIX in the Email region, which uses a different naming scheme
        /// with a numbered suffix.
        /// </summary>
        public const string AttachmentPath = "Path";
        /// <summary>
        /// Suffix naming the attachment size. The unit and number format are not fixed here, so
        /// readers and writers must agree on them between themselves.
        /// </summary>
        public const string AttachmentSize = "Size";
        /// <summary>
        /// Suffix naming the attachment's display name. The plain value "Name" is easy to collide
        /// with, so it should only be used together with the attachment prefix.
        /// </summary>
        public const string AttachmentName = "Name";
        /// <summary>
        /// Suffix flagging the attachment as encrypted. The value is a string like every other tag
        /// value, so parse it the same way on both the writing and the reading side.
        /// </summary>
        public const string AttachmentIsEncrypted = "IsEncrypted";
        /// <summary>
        /// Suffix naming the key that goes with an encrypted attachment. Tags carrying it hold
        /// secret material, so keep them out of logs and out of any interface that returns tags.
        /// </summary>
        public const string AttachmentAesKey = "AesKey";
		#endregion

		#region Project Management
		/// <summary>
		/// Links a message to a customer record. It shares the string space with the message tags,
		/// so its value must stay distinct from them.
		/// </summary>
		public const string CustomerID = "CustomerID";
        /// <summary>
        /// Links a message to a contact person at the customer named by CustomerID.
        /// </summary>
        public const string CustomerPersonID = "CustomerPersonID";
        /// <summary>
        /// Names the user who created the item. This is different from the message sender tags From
        /// and FromAddress.
        /// </summary>
        public const string CreatedByUserID = "CreatedByUserID";
        /// <summary>
        /// Names the user the item is currently assigned to. Unlike CreatedByUserID, this value can
        /// change over time.
        /// </summary>
        public const string AssignedToUserID = "AssignedToUserID";
		#endregion

		#region Email
		/// <summary>
		/// "Attachment_Name_" prefix for email attachment names ("Attachment_Name__1", "Attachment_Name__2", etc.)
		/// </summary>
		public const string TAG_ATTACHMENT_NAME_PREFIX = "Attachment_Name_";

		/// <summary>
		/// "Attachment_Path_" prefix for email attachment paths ("Attachment_Path__1", "Attachment_Path__2", etc.)
		/// </summary>
		public const string TAG_ATTACHMENT_PATH_PREFIX = "Attachment_Path_";

		/// <summary>
		/// "Attachment_Mime_" prefix for email attachment MIME types ("Attachment_Mime__1", "Attachment_Mime__2", etc.)
		/// </summary>
		public const string TAG_ATTACHMENT_MIME_PREFIX = "Attachment_Mime_";

        /// <summary>
        /// "Subject" The subject of the message.
        /// </summary>
        [OzA_TagExample(Subject,
            Description = "A text used as the subject of the message.", Example = "This is my subject", Types = [typeof(OzC_Messaging_Email)])]
        public const string Subject = "Subject";

        /// <summary>
        /// "HtmlBody" The text body of the message in HTML format (with formatting).
        /// </summary>
        [OzA_TagExample(HtmlBody,
            Description = "The HTML formatted body of the e-mail message. This is different from " +
			"the standard message text, which does not contain HTML tags.",
            Example = "Hello <B>World</B>!", Types = [typeof(OzC_Messaging_Email)])]
        public const string HtmlBody = "HtmlBody";

        /// <summary>
        /// "Body" The text body of the message in plain text format (without formatting).
        /// </summary>
        [OzA_TagExample(TextBody,
            Description = "The text body of the e-mail message.",
            Example = "Hello World!", Types = [typeof(OzC_Messaging_Email)])]
        public const string TextBody = "Body";

        /// <summary>
        /// "Attachment_Name__1" The name of the first attachment.
        /// </summary>
        [OzA_TagExample(TAG_ATTACHMENT_NAME,
            Description = "The name of the first attachment, if multiple attachments exist, increment the number.",
            Example = "My attached HTML", Types = [typeof(OzC_Messaging_Email)])]
        public const string TAG_ATTACHMENT_NAME = "Attachment_Name__1";

		/// <summary>
		/// "Attachment_Path__1" The path of the first attachment.
		/// </summary>
		[OzA_TagExample(TAG_ATTACHMENT_PATH,
            Description = "The path of the first attachment, if multiple attachments exist, increment the number.",
            Example = @"C:\tmp\myattachment1.html", Types = [typeof(OzC_Messaging_Email)])]
        public const string TAG_ATTACHMENT_PATH = "Attachment_Path__1";

        /// <summary>
        /// "Attachment_Mime__1" The mime type of the first attachment.
        /// </summary>
        [OzA_TagExample(TAG_ATTACHMENT_MIME,
            Description = "The mime type of the first attachment, if multiple attachments exist, increment the number.",
            Example = "text/html", Types = [typeof(OzC_Messaging_Email)])]
        public const string TAG_ATTACHMENT_MIME = "Attachment_Mime__1";

		/// <summary>
		/// "SenderAddress" Holds the email address of the sender.
		/// </summary>
		public const string SenderAddress = "SenderAddress";

		/// <summary>
		/// "SenderDisplayName" Holds the display name of the sender.
		/// </summary>
		public const string SenderDisplayName = "SenderDisplayName";

		/// <summary>
		/// "Recipient1Address" Holds the email address of the first recipient.
		/// </summary>
		public const string Recipient1Address = "Recipient1Address";

		/// <summary>
		/// "Recipient1DisplayName" Holds the display name of the first recipient.
		/// </summary>
		public const string Recipient1DisplayName = "Recipient1DisplayName";

		/// <summary>
		/// "Recipient2Address" Holds the email address of the second recipient.
		/// </summary>
		public const string Recipient2Address = "Recipient2Address";

		/// <summary>
		/// "Recipient2DisplayName" Holds the display name of the second recipient.
		/// </summary>
		public const string Recipient2DisplayName = "Recipient2DisplayName";

		/// <summary>
		/// "Recipient3Address" Holds the email address of the third recipient.
		/// </summary>
		public const string Recipient3Address = "Recipient3Address";

		/// <summary>
		/// "Recipient3DisplayName" Holds the display name of the third recipient.
		/// </summary>
		public const string Recipient3DisplayName = "Recipient3DisplayName";

		/// <summary>
		/// "EmailTemplateID" Holds the ID of an email template to be used when sending the message.
		/// </summary>
		public const string EmailTemplateID = "EmailTemplateID";

        /// <summary>
        /// "Direction" Which direction did the message go? Inbound from the outside world? Or was it going out?
        /// </summary>
        public const string Direction = "Direction";

        /// <summary>
        /// "Direction_Inbound" Indicates that the message is in the inbound direction, that is, it was an incoming message.
        /// Value of tag "Direction".
        /// </summary>
        public const string Direction_Inbound = "Inbound";

        /// <summary>
        /// "Direction_Outbound" Indicates that the message is in the outbound direction, that is, it was a message going from the system, sending it to outside world.
        /// Value of tag "Direction".
        /// </summary>
        public const string Direction_Outbound = "Outbound";

        /// <summary>
        /// "Signature" The signature tag holds the actual signature part of the message.
        /// </summary>
        public const string Signature = "Signature";

        /// <summary>
        /// "SignatureExtra" Marks a message as having a "Body" and "Signature" but the signature should
        /// be considered the additional content in the body field rather than delimiting the body.
        /// 
        /// Some messages do not seperate body from signature, so as a workaround the "SignatureExtra"
        /// can be used. For example, certain news sites or update notifications provide an "Unsubscribe"
        /// link at the bottom of the message, which when the content is analysed, can look a bit odd
        /// due to some paragraphs not having a blank line before them.
        /// </summary>
        public const string SignatureExtra = "SignatureExtra";

        /// <summary>
        /// "DateAnswered" The date of when this message was answered.
        /// This is a serialized timestamp (e.g. 2008-10-05 12:36:05).
        /// </summary>
        [OzA_TagExample(DateSent,
			Description = "The date this message was answered.",
			Example = "2020-01-05 05:18:00", Types = [typeof(OzC_Messaging_Email)])]
		public const string DateAnswered = "DateAnswered";

        /// <summary>
        /// "DateSent" The date when this message was sent.
        /// This is a serialized timestamp (e.g. 2008-10-05 12:36:05).
        /// </summary>
        [OzA_TagExample(DateSent,
			Description = "The date this message was sent.",
			Example = "2020-01-05 05:18:00", Types = [typeof(OzC_Messaging_Email)])]
		public const string DateSent = "DateSent";


        /// <summary>
        /// "DateReceived" The date when this message was received. This is a serialized timestamp, which preserves the OzDateTime.AbsTimestampLocal via OzDateTime.Serialize().
        /// </summary>
        [OzA_TagExample(DateReceived,
            Description = "The date this message was received.",
            Example = "2020-01-05 05:18:00", Types = [typeof(OzC_Messaging_Email)])]
        public const string DateReceived = "DateReceived";

        /// <summary>
        /// "TagsEncrypted" The tags of the message are in encrypted format and MUST NOT
        /// be returned via a REST interface or anywhere else. This is because the message is
        /// for example saved to a backup file or the database, but the originating unit is
        /// busy and needs to process the message later. Namely, the system being unable to send
        /// an SMS which is not plain text, it is encrypted before being sent to the database,
        /// and then will be decrypted when the message is retrieved from it.
        /// </summary>
        public const string TagsEncrypted = "TagsEncrypted";

        /// <summary>
        /// "Seen" Email flag \Seen: Message has been read.
        /// </summary>
        public const string Seen = "Seen";

        /// <summary>
        /// "Answered" Email flag \Answered: Message has been answered.
        /// </summary>
        public const string Answered = "Answered";

        /// <summary>
        /// "Flagged" Email flag \Flagged: Message is flagged for urgent/special attention.
        /// </summary>
        public const string Flagged = "Flagged";

        /// <summary>
        /// "Deleted" Email flag \Deleted: Message is "deleted" for removal by later EXPUNGE.
        /// </summary>
        public const string Deleted = "Deleted";

        /// <summary>
        /// "Draft" Email flag \Draft: Message has not completed composition (marked as a draft).
        /// </summary>
        public const string Draft = "Draft";

        /// <summary>
        /// "Recent" Email flag \Recent	message is "recently" arrived in this mailbox. This session is the first session to have been notified about this message; if the session is read-write, subsequent sessions will not see \Recent set for this message.
        /// </summary>
        public const string Recent = "Recent";

        /// <summary>
        /// "Visibile" Flag indiciating whether or not this message should be displayed within the GUI.
        /// </summary>
        public const string Visibile = "Visibile";

        /// <summary>
        /// "Hidden" Flags whether the message should be displayed on the GUI or not.
        /// </summary>
        public const string Hidden = "Hidden";
        #endregion

        #region Direct Card Lego
        /// <summary>
        /// "LegoSensor" The index of the sensor to be used when building an incoming message.
        /// </summary>
        public const string LEGO_SENSOR = "LegoSensor";

        /// <summary>
        /// "LegoSensorMode" The mode the lego sensor should operate in. For example: 'OZFLG_BFR_RAW'
        /// </summary>
        public const string LEGO_SENSOR_MODE = "LegoSensorMode";

        /// <summary>
        /// "LegoSensorValue" The value a sensor should be in, for example, the button should be 'pressed'.
        /// </summary>
        public const string LEGO_SENSOR_VALUE = "LegoSensorValue";
        #endregion

        #region OzMessage
        /// <summary>
        /// "Type" The type attribute of a message: SMS,Email,SerialPort... All messages related to SMS posses the "MSISDN" type.
        /// </summary>
        [OzA_TagExample(MType, Description = "The message type.", Example = "Email, SMS")]
        public const string MType = "Type";

        /// <summary>
        /// "MessageType" A tag specifying the type of message, for example, SMS or an email. This should set
        /// to a system specific value, for example "SMS" or "Email".
        /// </summary>
        public const string MessageType = "MessageType";

        /// <summary>
        /// "MessageType_Email" Value contained within the "MessageType" tag when representing an email message.
        /// </summary>
        public const string MessageType_Email = "Email";

        /// <summary>
        /// "MessageType_SMS" Value contained within the "MessageType" tag when representing an SMS message.
        /// </summary>
        public const string MessageType_SMS = "SMS";

		/// <summary>
		/// "MessageType_ChatHistory" Value contained within the "MessageType" tag when representing an
		/// chat history message (this is different from an OzManagedItem which has a different driver-specific structure). 
		/// </summary>
		public const string MessageType_ChatHistory = "ChatHistory";

        /// <summary>
        /// "MessageFormat" A message format, for example: RTF, Markdown, Plain, HTML, ...
        /// </summary>
        public const string MessageFormat = "MessageFormat";

        /// <summary>
        /// "MessageFormat_Markdown" Identifies that the MessageText within the message is in Markdown format.
        /// Markdown was selected as an open-standard for representing all message types, such as SMS and email in a structured manner.
        /// </summary>
        public const string MessageFormat_Markdown = "Markdown";

        /// <summary>
        /// "Conversation" A tag responsible for linking messages which belong to the same conversation together.
        /// </summary>
        public const string ConversationID = "Conversation";

        /// <summary>
        /// "MessageID" A tag uniquely identifying the message, which may be transferred to another system,
        /// for example, if a database is in use and multiple connections exist, the MessageID is retained between each one. 
        /// </summary>
        public const string MessageID = "MessageID";

        /// <summary>
        /// "MessageIDOriginal" A tag identical to what the "MessageID" tag contained when the message first came into the system.
        /// Some systems may or may not retain the MessageID, but the "MessageIDOriginal" should always be retained and set by the
        /// initial unit to which a message is submitted. 
        /// </summary>
        public const string MessageIDOriginal = "MessageIDOriginal";

        /// <summary>
        /// "MessageIDModifier" Allows for router ingress to systems to ensure that a MessageID they wish to retain is unique. 
        /// </summary>
        public const string MessageIDModifier = "MessageIDModifier";

        /// <summary>
        /// "DateCreated" Holds the date the Message was created on. This is a serialized timestamp that preserves the OzDateTime.AbsTimestampLocal via OzDateTime.Serialize() (e.g. 20190615124221PLUS0100).
        /// </summary>
        public const string DateCreated = "DateCreated";

        /// <summary>
        /// "Position" Position of the message within a conversation.
        /// </summary>
        public const string Position = "Position";

        /// <summary>
        /// "ShortLived" This tag 'uninstalls' an interactive queue once the message is sent.
        /// </summary>
        public const string ShortLived = "ShortLived";

        /// <summary>
        /// "Clear" Message is not answered. Only one clear message exists per conversation.
        /// </summary>
        public const string Clear = "Clear";

        /// <summary>
        /// "ClearCompleted" This message is not answered. It is always created on "Answer(null)".
        /// </summary>
        public const string ClearCompleted = "ClearCompleted";

        /// <summary>
        /// "CallID" The tag holding the call identifier. It identifies all call and activity related messages belonging to a call or activity between two participants.
        /// </summary>
        public const string CallID = "CallID";

        /// <summary>
        /// "Called" For PhonePersist on NEW message, carries over extension dialled last
        /// </summary>
        public const string PreviousCalledExtension = "Called";

        /// <summary>
        /// "CallState" A tag with a value from the OzCallState enumeration. This is used to store the call state of a telephone call.
        /// </summary>
        public const string CallState = "CallState";

        /// <summary>
        /// "RingTimeout" The amount of time (in milliseconds), MESSAGE.NEW is active (excluding early/first refresh messages); after that time, a MESSAGE.CLEAR value with the CLEAR RINGING tag is sent. This assumes that the phone has bad networking, and once it receives the MESSAGE.CLEAR, it recycles the messages at once, so that the process of dialling can be started over (if required). The value is generally +15-17 seconds, as PSTN phones are normally programmed to ring for a length of 15 seconds by default.
        /// </summary>
        public const string RingTimeout = "RingTimeout";

        /// <summary>
        /// "OutboundPrefix" A value to be prepended to a destination number. Overrides a prefix set in the unit itself.
        /// </summary>
        public const string OutboundPrefix = "OutboundPrefix";

        /// <summary>
        /// "FromDisplayName"
        /// </summary>
        public const string FromDisplayName = "FromDisplayName";

        /// <summary>
        /// "ToDisplayName"
        /// </summary>
        public const string ToDisplayName = "ToDisplayName";

		/// <summary>
		/// "ConversationOpen" Value of tag.
		/// </summary>
		public const string ConversationOpen = "ConversationOpen";

		/// <summary>
		/// "SystemInstructions" Instructions provided to an LLM (Large Language Model) to guide its behavior.
		/// </summary>
		public const string SystemInstructions = "SystemInstructions";
		#endregion

		#region SMS, Mobile
		/// <summary>
		/// "SMSClass" Tag name - class of the SMS message
		/// </summary>
		public const string SMSClass = "SMSClass";

        /// <summary>
        /// "NG_ContentType" Tag name - Ozeki NG SMS content type
        /// </summary>
        public const string NG_SMS_Content_Type = "NG_ContentType";

        /// <summary>
        /// "OriginalMessage" Tag name - original message
        /// </summary>
        public const string OriginalMessage = "OriginalMessage";

        /// <summary>
        /// "OriginalMessageText" Tag name - original message version of the text
        /// </summary>
        public const string OriginalMessageText = "OriginalMessageText";

        /// <summary>
        /// "OriginalMessageID" Tag name - original message ID
        /// </summary>
        public const string OriginalMessageID = "OriginalMessageID";

        /// <summary>
        /// "PduPart" Tag name - pdu part
        /// </summary>
        public const string PduPart = "PduPart";

        /// <summary>
        /// "PduCount" Tag name - count of PDU parts
        /// </summary>
        public const string PduCount = "PduCount";

        /// <summary>
        /// "Pdu" Tag name - PDU content
        /// </summary>
        public const string Pdu = "Pdu";

        /// <summary>
        /// "PduSubmitReference" Tag name - submit reference of the PDU
        /// </summary>
        public const string PduSubmitReference = "PduSubmitReference";

        /// <summary>
        /// "SMS_Encoded" Tag name - indicates if the SMS is encoded
        /// </summary>
        public const string SMS_Encoded = "SMS_Encoded";

        /// <summary>
        /// "TP_DCS" Tag name - Data Coding Scheme (07h) of the User Data Header
        /// </summary>
        public const string SMS_TP_DCS = "TP_DCS";

        /// <summary>
        /// "TP_PID" Tag name - Protocol Identifier field of the User Data Header
        /// </summary>
        public const string SMS_TP_PID = "TP_PID";

        /// <summary>
        /// "TP_UD" Tag name - User Data field of the User Data Header
        /// </summary>
        public const string SMS_TP_UD = "TP_UD";

        /// <summary>
        /// "TP_UDH" Tag name - User Data Header
        /// </summary>
        public const string SMS_TP_UDH = "TP_UDH";

        /// <summary>
        /// "TryCount" Tag name - try count of the message
        /// </summary>
        public const string TryCount = "TryCount";

        /// <summary>
        /// "TaskID" Tag name - task ID of the message
        /// </summary>
        public const string TaskID = "TaskID";

        /// <summary>
        /// "PduTag" Tag name - PDU tag
        /// </summary>
        public const string PduTag = "PduTag";

        /// <summary>
        /// "PduPreserve" Tag name - PDU preserved
        /// </summary>
        public const string PduPreserve = "PduPreserve";

        /// <summary>
        /// "Protocol" Tag name - protocol of the message
        /// </summary>
        public const string Protocol = "Protocol";

        /// <summary>
        /// "Port" Tag name - port of the message
        /// </summary>
        public const string Port = "Port";

        /// <summary>
        /// "DestPort" Tag name - destination port of the message
        /// </summary>
        public const string DestPort = "DestPort";

        /// <summary>
        /// "SrcPort" Tag name - source port of the message
        /// </summary>
        public const string SrcPort = "SrcPort";

        /// <summary>
        /// "DeliveryReportRequest" Tag name - indicates if delivery report is requested
        /// </summary>
        public const string DeliveryReportRequest = "DeliveryReportRequest";
        #endregion

        #region Delivery Report
        /// <summary>
        /// "DeliveryReport" Value of tag indicating this message is a delivery report for a message
        /// that was previously sent.
        /// </summary>
        public const string DeliveryReport = "DeliveryReport";

        /// <summary>
        /// "DeliveredToConnection" Value of tag indicating which connection the message with the
        /// associated reported was previously sent from.
        /// </summary>
        public const string DeliveredToConnection = "DeliveredToConnection";

        /// <summary>
        /// "DeliveredToAddress" Value of tag indicating which address the message with the
        /// associated reported was previously sent from.
        /// </summary>
        public const string DeliveredToAddress = "DeliveredToAddress";

		/// <summary>
		/// "DeliveredToStation" Value of tag indicating which station the message with the
		/// associated reported was previously sent from.
		/// </summary>
		public const string DeliveredToStation = "DeliveredToStation";

        /// <summary>
        /// "DeliveryStatus" The delivery status of the message. It shows if it reaches the phone successfully, or not. It can be SUCCESS, FAIL, PENDING.
        /// </summary>
        public const string DeliveryStatus = "DeliveryStatus";

        /// <summary>
        /// "DeliveryDate" The date when the message is delivered or failed to be delivered.
        /// </summary>
        public const string DeliveryDate = "DeliveryDate";
		#endregion

		#region Submit Report
		/// <summary>
		/// "SubmitReport" Value of tag indicating this message is a submit report for a message
        /// that was previously generated as a result sending a message.
        /// </summary>
        public const string SubmitReport = "SubmitReport";

        /// <summary>
        /// "SubmitStatus" The status of the message just after sending the message. It is true if it is sent, it is false if the gateway refused it.
        /// </summary>
        public const string SubmitStatus = "SubmitStatus";

        /// <summary>
        /// "SubmittedToAddress" Value of tag indicating which address the message with the
        /// associated submit report was previously sent to.
        /// </summary>
        public const string SubmittedToAddress = "SubmittedToAddress";

        /// <summary>
        /// "SubmittedToConnection" Value of tag indicating which conection the message with the
        /// associated submit report was previously sent to.
        /// </summary>
        public const string SubmittedToConnection = "SubmittedToConnection";

		/// <summary>
		/// "SubmittedToStation" Value of tag indicating which station the message with the
		/// associated submit report was previously sent to.
		/// </summary>
		public const string SubmittedToStation = "SubmittedToStation";

        /// <summary>
        /// "SubmitDate" The date of the submit report.
        /// </summary>
        public const string SubmitDate = "SubmitDate";

        /// <summary>
        /// "SubmitReference" The submit reference number, do not confuse with message reference within a connection database.
        /// </summary>
        public const string SubmitReference = "SubmitReference";

        /// <summary>
        /// "SubmitProgress" Tells whether mobile RL08XXT gateway is already confirmed from the GSM-modem to send the message to the mobile phone. Otherwise a FAIL MO (Mobile Originated) message is given immediately. The values can be SUCCESS, FAIL, PENDING.
        /// </summary>
        public const string SubmitProgress = "SubmitProgress";

        /// <summary>
        /// "StatusMessage" BulkSMS gateway submit report. The status messages from the gateway.
        /// </summary>
        public const string StatusMessage = "StatusMessage";

		/// <summary>
		/// "ConnectionID" A tag indicating the virtual SMPP connection to be used when sending a message.
		/// </summary>
		public const string ConnectionID = "ConnectionID";
		#endregion

		#region Facebook
		/// <summary>
		/// Tag naming a Facebook group. Its upper-case constant name does not match its mixed-case
		/// value, so search for the value string when tracing where stored tags are used.
		/// </summary>
		public const string FACEBOOK_GROUP = "Facebook_Group";
        #endregion

        #region SQL
        /// <summary>
        /// SQL keywords kept as tag names, presumably so a query can be carried as parts inside the
        /// tag dictionary. ORDERBY, GROUPBY and THENBY contain a space, so any code that splits on
        /// spaces must treat each of them as a single name.
        /// </summary>
        public const string SQL = "SQL";
        /// <summary>
        /// The column list part of a query carried as a tag.
        /// </summary>
        public const string SELECT = "SELECT";
        /// <summary>
        /// The join clause part of a query carried as a tag.
        /// </summary>
        public const string JOIN = "JOIN";
        /// <summary>
        /// The filter condition part of a query carried as a tag.
        /// </summary>
        public const string WHERE = "WHERE";
        /// <summary>
        /// Its value contains a space: "ORDER BY".
        /// </summary>
        public const string ORDERBY = "ORDER BY";
        /// <summary>
        /// "ORDER" is a separate tag from "ORDER BY". Exact key lookup keeps the two apart, but a
        /// prefix match would confuse them.
        /// </summary>
        public const string ORDER = "ORDER";
        /// <summary>
        /// Its value contains a space: "GROUP BY".
        /// </summary>
        public const string GROUPBY = "GROUP BY";
        /// <summary>
        /// Its value contains a space: "THEN BY".
        /// </summary>
        public const string THENBY = "THEN BY";
        /// <summary>
        /// The row limit part of a query carried as a tag.
        /// </summary>
        public const string LIMIT = "LIMIT";
        #endregion

        #region TTS
        /// <summary>
        /// "TTS" Message Tag for adding TTS with possible multiple voices.
        /// Used in conjunction with FROM tags: VoiceInfo_Language, VoiceInfo_Name, VoiceInfo_Text, AUDIO_FORMAT
        /// </summary>
        public const string TTS = "TTS";

        /// <summary>
        /// "VoiceLanguage" Tag specifying the TTS voice language.
        /// </summary>
        public const string VoiceInfo_Language = "VoiceLanguage";

        /// <summary>
        /// "VoiceName" Tag specifying the TTS voice name.
        /// </summary>
        public const string VoiceInfo_Name = "VoiceName";

        /// <summary>
        /// "VoiceText" Tag specifying the TTS voice message text.
        /// </summary>
        public const string VoiceInfo_Text = "VoiceText";

        /// <summary>
        /// "AudioFormat" Tag specifying audio format specification, like codec, sample rate in Hertz, bits/sample, channels.
        /// You might use it with the "Audio Processor" for most versatile settings.
        /// </summary>
        public const string AUDIO_FORMAT = "AudioFormat";
		#endregion

		#region Other
		/// <summary>
		/// "Duration" is a value denoting the duration of something, for example
		/// a voice file.
		/// </summary>
		public const string Duration = "Duration";
        #endregion

		#region All Constants
		/// <summary>
		/// Returns all constants within this class.
		/// </summary>
		/// <returns>All constants within this class.</returns>
		public static IEnumerable<FieldInfo> GetConstants() {
            // FlattenHierarchy has no effect here because the class is static and has no base
            // class with constants, so only OzTag's own public static fields are returned.
            FieldInfo[] fields = typeof(OzTag).GetFields(BindingFlags.Public |
                BindingFlags.Static | BindingFlags.FlattenHierarchy);

            // IsLiteral keeps only const fields. !IsInitOnly also rules out readonly fields,
            // although a literal field is never init-only anyway. The Attachment suffixes and the
            // SQL keywords come back along with the tag names, and so do value constants such as
            // "Inbound" and "Email".
            return fields.Where(fi => fi.IsLiteral && !fi.IsInitOnly);
        }
        #endregion

        #region Static Get Methods
        /// <summary>
        /// Returns the tag value, or an empty string when the name is missing, so callers cannot
        /// tell a missing tag from an empty one. A null dictionary throws, and so does a null name.
        /// </summary>
        public static string GetStringTag(string name, Dictionary<string, string> tags) {
            // This does two lookups. TryGetValue would do the same work in a single lookup.
            if(tags.ContainsKey(name)) {
                return tags[name];
            }

            return "";
        }

        /// <summary>
        /// Parses the tag value with the current culture. Values that cannot be parsed throw a
        /// FormatException, including the compact form "20190615124221PLUS0100". A missing tag
        /// falls back to the current time rather than failing.
        /// </summary>
        public static DateTime GetDateTag(string name, Dictionary<string, string> tags) {
            if(tags.ContainsKey(name)) {
                return DateTime.Parse(tags[name]);
            }

            // A missing date silently becomes "now", so anything that sorts or filters by date
            // will treat an undated message as brand new.
            return OzDateTime.Now;
        }
        #endregion
    }
}
