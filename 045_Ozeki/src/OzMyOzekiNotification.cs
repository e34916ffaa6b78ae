/*
 * Defines a notification item with channel, timestamp, title, content and an optional URL, and a
 * single shared manager for those items. The manager is created lazily through Instance. Its
 * constructor registers it as the default manager for the item type and turns on persistence.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Notification", Plural = "Notifications")]
    [OzA_Description("You can create your custom content.")]
    [DataContract(Name = "OzMyOzekiNotification", Namespace = "Ozeki")]
    public class OzMyOzekiNotification : OzManagedItem
    {
        [DataMember]
        public String ChannelID { get; set; }

        [DataMember]
        public long Timestamp { get; set; }
        [DataMember]
        public String Title { get; set; }
        [DataMember]
        public String Content { get; set; }
        [DataMember]
        public String? URL { get; set; }
    }

    public class OzMyOzekiNotificationManager : OzItemManager<OzMyOzekiNotification>
    {
        private static readonly object _sync = new object();
        private static OzMyOzekiNotificationManager _instance;
        public static OzMyOzekiNotificationManager Instance
        {
            get
            {

                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from each building a manager and registering it
                // twice.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzMyOzekiNotificationManager();
                        }
                    }
                }

                return _instance;
            }
        }
        private OzMyOzekiNotificationManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzMyOzekiNotification), this, true);
            MakePersistent("AppData", "MyOzeki", "Notification", "notif_");
        }
    }
}
