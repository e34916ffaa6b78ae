/*
 * Stores general CRM activities through a lazily created singleton manager. Each OzActivity is
 * stamped with its creation time, tied to an account ID and listed newest first by date.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    public class OzActivityManager : OzItemManager<OzActivity>
    {
        static readonly object _sync = new object();
        static OzActivityManager _instance;
        /// <summary>
        /// Double-checked locking, so concurrent first calls still build only one manager.
        /// </summary>
        public static OzActivityManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzActivityManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzActivityManager() : base()
        {
            this.MakePersistent("AppData", "CRM", "Activities", "Standard", "Activity_");
        }
    }

    [OzA_NiceTypeName("Activity")]
    [DataContract(Name = "OzActivity", Namespace = "Ozeki")]
    public class OzActivity : OzManagedItem
    {
        [DataMember]
        [OzA_List("Date")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public DateTime CreateDate { get; set; }
        [DataMember]
        [OzA_List("Account")]
        public string AccountID { get; set; }
        [DataMember]
        [OzA_List("Action")]
        public string ActivityAction { get; set; }

        public OzActivity() : base()
        {
            CreateDate = OzDateTime.Now;
        }
        /// <summary>
        /// Returns ActivityAction as it is, so an activity whose action was never set returns null;
        /// subclasses such as the download activity replace this text.
        /// </summary>
        public override string ToString()
        {
            return ActivityAction;
        }
    }
}
