using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Manager class to provide the configuration items for the chat server application
    /// </summary>
    [OzA_NiceTypeName("Chat server settings", Plural = "Settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure your system")]
    public class OzConfigManagerChatServer : OzItemManager<OzConf>
    {
        /// <summary>
        /// Singleton pattern: singleton instance
        /// </summary>
        static OzConfigManagerChatServer _instance = null;
        /// <summary>
        /// Singleton pattern: sync object
        /// </summary>
        static readonly object _sync = new object();
        /// <summary>
        /// Singleton pattern: public instance accesor
        /// </summary>
        public static OzConfigManagerChatServer Instance
        {
            get
            {
                // Double-checked lock: the outer check avoids locking on every read, and the inner
                // check stops two threads from both constructing the instance.
                if (_instance == null)
                {
                    lock (_sync) //double checking
                    {
                        if (_instance == null)
                            _instance = new OzConfigManagerChatServer();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OzConfigManagerChatServer()
        {
            Name = "Config";
            ID = "System";
            // Entries are stored under "Config"/"ChatServer" with the prefix "setting_".
            // CreateDefaultEntries fills the store when it is empty.
            this.MakePersistent("Config", "ChatServer", "setting_");
        }

        /// <summary>
        /// Create entries if no entries entries are in file or file does not exist
        /// </summary>
        public override List<OzConf> CreateDefaultEntries()
        {
            return new List<OzConf>() { new OzConfig_ChatServer(),new OzConfig_MyValmeNia(),new OzConfig_ChatServerWebserver()};
        }

        /// <summary>
        /// Returns the entry named by T's nice type name. If none exists, it creates one and adds
        /// it, so it never returns null for a T that can be constructed.
        /// </summary>
        public T SelectByType<T>() where T : OzConf, new()
        {
            string niceTypeName = OzEntityDescription<T>.Get.NiceTypeName;
            T result = Select<T>(niceTypeName);
            if (result != null)
                return result;
            
            // The new instance gets the defaults from its constructor. This relies on every config
            // type keeping its Name equal to its nice type name, or the next lookup will miss it
            // and add a duplicate.
            OzConf conf = Activator.CreateInstance(typeof(T)) as OzConf;            
            Add(conf);
            return (T)conf;
        }
    }
}
