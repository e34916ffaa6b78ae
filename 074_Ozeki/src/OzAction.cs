/*
 * Keeps CRM action records through a lazily created singleton manager. Each OzAction holds a
 * requested date and a completed date, both ordered newest first in lists, plus a constant display
 * label.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    public class OzActionManager : OzItemManager<OzAction>
    {
        static readonly object _sync = new object();
        static OzActionManager _instance;
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two racing threads from each building a manager.
        /// </summary>
        public static OzActionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzActionManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzActionManager() : base()
        {
            this.MakePersistent("CRM", "Actions", "Standard", "Action_");
        }
    }

    [OzA_NiceTypeName("Action")]
    [DataContract(Name = "OzAction", Namespace = "Ozeki")]
    public class OzAction : OzManagedItem
    {
        [DataMember]
        [OzA_List("Requested Date")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public DateTime RequestedDate { get; set; }

        [DataMember]
        [OzA_List("Completed Date")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public DateTime CompletedDate { get; set; }

        /// <summary>
        /// Not a DataMember, so it is not stored; it only feeds the "Action" list column from
        /// ToString, which always returns "Action".
        /// </summary>
        [OzA_List("Action")]
        public string Action
        {
            get { return ToString(); }
        }

        public OzAction() : base()
        {
            // CompletedDate is not set here and keeps default(DateTime) until it is assigned.
            RequestedDate = OzDateTime.Now;
        }

        public override string ToString()
        {
            return "Action";
        }
    }
}
