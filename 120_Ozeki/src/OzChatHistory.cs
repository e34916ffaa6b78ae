/*
 * Holds one chat conversation as a serializable managed item: a list of role-tagged messages, a
 * private string-keyed tag map, an optional sender address, and creation and modification
 * timestamps. AddMessage appends a new message and stamps the modification time, and
 * DialogToString renders the messages one per line. Copy builds a new history that shares the same
 * message objects. The Tags and Messages getters create an empty collection on first read, so they
 * never return null even after the serializer or a caller assigns null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    [DataContract(Name = "ChatHistory", Namespace = "Ozeki")]
    public class OzChatHistory : OzManagedItem
    {
        [DataMember]
        public string? SenderAddress;
        [DataMember]
        public DateTime CreateDate;
        [DataMember]
        public DateTime LastModifiedDate;
        /// <summary>
        /// Private but marked as a data member, so tags are serialized while other code reaches
        /// them only through GetTag and SetTag.
        /// </summary>
        [DataMember]
        private Dictionary<string, string> Tags
        {
            get
            {
                if (this._tags == null)
                    this._tags = new Dictionary<string, string>();
                return this._tags;
            }
            set
            {
                this._tags = value;
            }
        }
        [DataMember]
        public List<OzChatMessage> Messages
        {
            get
            {
                if (this._messages == null)
                    this._messages = new List<OzChatMessage>();
                return this._messages;
            }
            set
            {
                this._messages = value;
            }
        }
        private Dictionary<string, string>? _tags;
        private List<OzChatMessage>? _messages;

        /// <summary>
        /// The modification time is updated before the message is built and appended.
        /// </summary>
        public void AddMessage(OzChatAuthorRole role, string content)
        {
            this.LastModifiedDate = DateTime.Now;
            if (this.Messages == null)
                this.Messages = new List<OzChatMessage>();

            OzChatMessage message = new OzChatMessage(role, content);

            this.Messages.Add(message);
        }
        public override string ToString()
        {
            return base.ToString();
        }
        /// <summary>
        /// Each message contributes its ToString text plus a line break, e.g. two messages give
        /// "User: hi" and "Assistant: hello" on separate lines.
        /// </summary>
        public string DialogToString()
        {
            if (this.Messages == null)
                return "";

            StringBuilder sb = new StringBuilder();

            foreach (OzChatMessage? oM in this.Messages)
            {
                string str = oM.ToString();
                sb.AppendLine(str);
            }

            return sb.ToString();
        }
        /// <summary>
        /// The copy gets fresh timestamps, no sender address and no tags; its list is new but holds
        /// the same message objects, so editing a message's Content shows in both histories.
        /// </summary>
        public OzChatHistory Copy()
        {
            OzChatHistory copied = new OzChatHistory();

            foreach (OzChatMessage? oM in this.Messages)
            {
                copied.Messages.Add(oM);
            }
            return copied;
        }
        /// <summary>
        /// Returns the stored value, or defaultTagValue when the name is absent; a null tagName
        /// throws from the dictionary.
        /// </summary>
        public string GetTag(string tagName, string defaultTagValue)
        {
            if (!this.Tags.ContainsKey(tagName))
                return defaultTagValue;

            return this.Tags[tagName];
        }
        /// <summary>
        /// Adds the tag when new and overwrites it otherwise, so repeated calls with one name keep
        /// only the last value.
        /// </summary>
        public void SetTag(string tagName, string value)
        {
            if (!this.Tags.ContainsKey(tagName))
            {
                this.Tags.Add(tagName, value);
                return;
            }

            this.Tags[tagName] = value;
        }
        /// <summary>
        /// CreateDate and LastModifiedDate come from two separate DateTime.Now reads, so they may
        /// differ by a few ticks.
        /// </summary>
        public OzChatHistory()
        {
            this.CreateDate = DateTime.Now;
            this.LastModifiedDate = DateTime.Now;

        }
        public OzChatHistory(string senderAddress)
        {
            this.SenderAddress = senderAddress;
            this.CreateDate = DateTime.Now;
            this.LastModifiedDate = DateTime.Now;
        }
        /// <summary>
        /// Adds no behaviour of its own and passes createAction to the base class.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
        }
    }
}
