/*
 * Supplies fixed branding strings and the application type for the chat server through a lazily
 * created singleton; FenreRaChatServer.DefaultLabel returns its Instance. Every property is a
 * constant getter, so the values change only by editing the code.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Own application labeling
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "FenreRaLabeling_ChatServer", Namespace = "Ozeki")]
    public class FenreRaLabeling_ChatServer : OzAppLabeling
    {
        /// <summary>
        /// Singleton pattern: singleton instance
        /// </summary>
        static FenreRaLabeling_ChatServer _instance = null;
        /// <summary>
        /// Singleton pattern: sync object
        /// </summary>
        static readonly object _sync = new object();
        /// <summary>
        /// Singleton pattern: public instance accesor
        /// </summary>
        public static FenreRaLabeling_ChatServer Instance
        {
            get
            {
                // The outer check skips locking once the instance exists; the inner check under
                // _sync stops two threads that both saw null from creating two instances.
                if (_instance == null)
                {
                    lock (_sync) //double checking
                    {
                        if (_instance == null)
                            _instance = new FenreRaLabeling_ChatServer();
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Singleton pattern: constructor
        /// </summary>
        FenreRaLabeling_ChatServer()
        {
        }

        /// <summary>
        /// BrandName and ProductName are separate values; ProductName uses the same text as the
        /// app's ApplicationName.
        /// </summary>
        public override string BrandName
        {
            get
            {
                return "OZEKI";
            }
        }

        public override string ProductName
        {
            get
            {
                return "Chat Server";
            }
        }

        public override Type AppType
        {
            get
            {
                return typeof(OzAppChatServer);
            }
        }

        public override string Website
        {
            get
            {
                // Website and Email are returned without a scheme or a mailto prefix.
                return "www.chatvendor.example";
            }
        }

        public override string Email
        {
            get
            {
                return "info@chatvendor.example";
            }
        }

        public override string ProductDescription
        {
            get
            {
                return "Ozeki Chat Server allows you to setup your own Peer to Peer (P2P) Instant Messaging network. This will be your private network, where your employees and your hardware devices will be able to exchange short text messages and files with each other.";
            }
        }
    }
}
