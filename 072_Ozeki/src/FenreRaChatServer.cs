using System.Net.Sockets;

namespace Ozeki
{
    /// <summary>
    /// Application implementation
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "FenreRaChatServer", Namespace = "Ozeki")]
    public partial class FenreRaChatServer : OzApp
    {
        /// <summary>
        /// Singleton pattern: singleton instance
        /// </summary>
        static FenreRaChatServer _instance = null;
        /// <summary>
        /// Singleton pattern: sync object
        /// </summary>
        static readonly object sync = new object();
        /// <summary>
        /// Singleton pattern: public instance accesor
        /// </summary>
        public static FenreRaChatServer Instance
        {
            get
            {
                // Double-checked lock for lazy creation. The private constructor means this
                // property is the only way to get an instance.
                if (_instance == null)
                {
                    lock (sync) //double checking
                    {
                        if (_instance == null)
                            _instance = new FenreRaChatServer();
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Singleton pattern: constructor
        /// </summary>
        FenreRaChatServer()
        {
        }

        public const string IM_desktop_icon = "FenreRaIM_desktop.svg";
        public const string IM_user_icon = "TwoUsers_top_menu.svg";

        public const string ApplicationName = "Chat Server";

        public const string PageName_ListenerEvents = "Listener";
        public const string PageName_TunnelEvents = "Tunnel events";
        public const string PageName_ChatControlPanel = "Chat control";
        public const string PageName_ChatClient = "Chat client";

        /// <summary>
        /// A fixed product identifier. Keep it stable, since it identifies this application.
        /// </summary>
        public override string ProductCode { get { return "OZ2CHS"; } }

        /// <summary>
        /// Overriden: human friendly identifier
        /// </summary>
        public override string AppName { get { return ApplicationName; } }

        /// <summary>
        /// Overriden: Human friendly description of software
        /// </summary>
        public override string Slogen { get { return "Setup your own chat network, to communicate with people or devices."; } }

        /// <summary>
        /// Overriden: Name of the application logo file to display
        /// </summary>
        public override string Icon { get { return IM_desktop_icon; } }        

        /// <summary>
        /// Messaging is turned off for this application.
        /// </summary>
        public override OzMessagingModeType MessagingMode { get { return OzMessagingModeType.NonMessaging; } }

        protected override OzAppLabeling DefaultLabel()
        {
            // The application labels itself with the chat server labeling singleton.
            return FenreRaLabeling_ChatServer.Instance;
        }

        protected override void SafeDispose()
        {
            base.SafeDispose();
        }

        /// <summary>
        /// When the framework loads or creates the application object, that object becomes the
        /// singleton, replacing any instance made earlier through Instance.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }
    }
}
