using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// A computer of the cluster: the address and port its cluster service answers on, its
    /// priority (0 = Master, n = Slave n) and what the keep-alive found out about it.
    /// </summary>
    [DataContract(Name = "OzClusterComputer", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Computer", Plural = "Computers")]
    [OzA_Icon("LCDMonitor_top_menu.svg")]
    [OzA_ListHeader("Computers", EmptyRowVisible = OzVisibility.Visible)]
    [OzA_FormHeader(DescriptionLabel = "Please enter the IP address and the cluster port of a computer of the cluster, and its role.")]
    public class OzClusterComputer : OzManagedItem
    {
        /// <summary>
        /// The port a cluster service answers on when no other is given.
        /// </summary>
        public const int DefaultPort = 9510;

        [OzA_List("IP address")]
        [OzA_Form("IPAddress", Type = typeof(OzGPC_TextBox), Label = "IP address", GroupBox = "Computer")]
        [OzA_Validator(typeof(OzValidator_ComputerIP))]
        [DataMember(Name = "IPAddress")]
        public string IPAddress { get; set; }

        [OzA_List("Port")]
        [OzA_Form("Port", Type = typeof(OzGPC_TextBox), Label = "Cluster port", GroupBox = "Computer")]
        [DataMember(Name = "Port")]
        public int Port { get; set; } = DefaultPort;

        [DataMember(Name = "Priority")]
        public int Priority { get; set; }

        /// <summary>
        /// The role follows the priority: priority 0 is the Master, priority n is Slave n.
        /// </summary>
        [OzA_List("Role")]
        [OzA_Form("CurrentRole", Type = typeof(OzGPC_ComboBox_Enum<OzClusterNodeRole>), Label = "Role", GroupBox = "Computer")]
        [OzA_Validator(typeof(OzValidatorComputerRole))]
        public OzClusterNodeRole CurrentRole
        {
            get { return (OzClusterNodeRole)Priority; }
            set { Priority = (int)value; }
        }

        [OzA_List("State")]
        public OzComputerState State { get; set; }

        /// <summary>
        /// The computer answered a keep-alive since this program started.
        /// </summary>
        public bool hasBeenOnline;

        private ConcurrentDictionary<string, FileTransferItem> _sendingFileEvents;
        private ConcurrentDictionary<string, FileTransferItem> _failedToSendFileEvents;
        private object _sendingFileEventsLock;

        /// <summary>
        /// 1 while a thread sends this computer's queued file events.
        /// </summary>
        public int IsSendingFileEvents;

        /// <summary>
        /// File events waiting to be sent to this computer, by path.
        /// </summary>
        public ConcurrentDictionary<string, FileTransferItem> SendingFileEvents
        {
            get { return LazyInitializer.EnsureInitialized(ref _sendingFileEvents); }
        }

        /// <summary>
        /// File events that could not be sent to this computer and wait for a retry.
        /// </summary>
        public ConcurrentDictionary<string, FileTransferItem> FailedToSendFileEvents
        {
            get { return LazyInitializer.EnsureInitialized(ref _failedToSendFileEvents); }
        }

        public object SendingFileEventsLock
        {
            get { return LazyInitializer.EnsureInitialized(ref _sendingFileEventsLock); }
        }

        public override string ToString()
        {
            return IPAddress + ":" + Port;
        }
    }
}
