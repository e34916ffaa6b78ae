using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A service of the chat server that stands in the connection list as a user of its own
    /// (the domain controller and the relay controller): it is named ServiceNamePrefix@domain,
    /// signs with the station's RSA key and keeps its chat traffic in a log file of its own.
    /// </summary>
    [DataContract(Name = "OzChatService", Namespace = "Ozeki")]
    public class OzChatService : OzUser
    {
        [NonSerialized] private OzLogSource _logSourceChat;

        public OzChatService()
        {
        }

        public OzChatService(string username_at_domain)
            : base(username_at_domain)
        {
        }

        /// <summary>
        /// The local name of the service (the part before the @ of its ID).
        /// </summary>
        public virtual string ServiceNamePrefix
        {
            get { return "ChatService"; }
        }

        /// <summary>
        /// The key pair the service's messages are signed and decrypted with: the station's own.
        /// </summary>
        public OzRSAKeys RSAKey
        {
            get { return OzFeatureEncryption.RSAKey; }
        }

        /// <summary>
        /// The log of the messages the service sends and receives; the service's own log until
        /// InitLogFileForChat gives it a file of its own.
        /// </summary>
        public OzLogSource LogSourceChat
        {
            get { return _logSourceChat ?? M.LogSource; }
        }

        /// <summary>
        /// Sets up P2P/&lt;ID&gt;.txt for the service's chat traffic, kept out of the syslog.
        /// </summary>
        protected void InitLogFileForChat()
        {
            _logSourceChat = OzLogSource.Create(ID + " chat");
            var logCfg = new OzLogConsumerFileConfig(Path.Combine("P2P", CyneTraStrings.ToFileName(ID) + ".txt"));
            OzSystemLogger.RegisterLogConsumer(_logSourceChat, new OzLogConsumerFile(logCfg));
            OzSystemLogger.ExcludeFromSyslog(_logSourceChat);
        }
    }
}
