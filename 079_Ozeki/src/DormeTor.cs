/*
 * Models one Windows service as a named managed item for list and form views, with Name used as
 * the service name. Display name and status are data contract members. Start mode and binary path
 * are fetched lazily from the process-wide OzServiceProvider.Instance on first read. Status
 * changes raise OnServiceStatusChanged and then a StatusLabel property change. Items sort by
 * descending status and are equal when name and display name match.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("OzGPC_SmartWelcome_Cog.svg")]
    [OzA_NiceTypeName("Windows service", ShortName = "Service")]
    [OzA_Description("Windows service is a computer program that operates in the background.")]
    [OzA_ListHeader("Service", EmptyRowVisible = OzVisibility.Hidden, SelectionCountVisible = OzVisibility.Hidden)]
    [OzA_FormHeader(DescriptionTitle = "Windows service", DescriptionLabel = "Windows service is a computer program that operates in the background.")]
    [DataContract(Name = "DormeTor", Namespace = "Ozeki")]
    public class DormeTor : OzManagedItemWithName
    {
        private const string GroupBox_General = "General";

        /// <summary>
        /// A separate flag is needed because an enum has no null state; the StartMode setter sets
        /// it.
        /// </summary>
        private bool _isStartModeLoaded;
        private OzServiceStartMode _startMode;
        /// <summary>
        /// Null means not loaded, so while it stays null every BinaryPath read queries the provider
        /// again.
        /// </summary>
        private string _binaryPath;

        [OzA_Form("ServiceName", Label = "Service name", GroupBox = GroupBox_General)]
        public string ServiceName { get => Name; set => Name = value; }

        [DataMember]
        [OzA_List("DisplayName", Label = "Display name")]
        [OzA_Form("DisplayName", Label = "Display name", GroupBox = GroupBox_General)]
        public string DisplayName { get; set; }

        [OzA_Form("StartMode", Label = "Start mode", Type = typeof(OzGPC_ComboBox_Enum<OzServiceStartMode>), GroupBox = GroupBox_General)]
        public OzServiceStartMode StartMode
        {
            get
            {
                if (!_isStartModeLoaded)
                {
                    // If the StartMode setter is not called during this query, the flag stays
                    // false and the next read queries again.
                    updateProperties();
                }

                return _startMode;
            }
            set
            {
                _isStartModeLoaded = true;
                _startMode = value;
            }
        }

        [OzA_Form("BinaryPath", Label = "Binary path", Type = typeof(OzGPC_TextArea), GroupBox = GroupBox_General)]
        public string BinaryPath
        {
            get
            {
                if (_binaryPath == null)
                {
                    updateProperties();
                }

                return _binaryPath;
            }
            set => _binaryPath = value;
        }

        [DataMember]
        private OzServiceControllerStatus _status;
        public OzServiceControllerStatus Status
        {
            get => _status;
            set
            {
                // The early return means listeners hear only of real changes.
                if (_status == value)
                {
                    return;
                }

                _status = value;
                CallOnServiceStatusChanged();
                CallOnPropertyChanged("StatusLabel");
            }
        }

        public event EventHandler<EventArgs> OnServiceStatusChanged;
        private void CallOnServiceStatusChanged() => OnServiceStatusChanged.Raise(this, EventArgs.Empty);

        private void updateProperties()
        {
            // Throws NullReferenceException if SetInstance was never called.
            OzServiceProvider.Instance.TryQueryConfig(ServiceName, this);
        }

        public override int CompareTo(object obj)
        {
            if (obj == null)
            {
                return -1;
            }

            if (obj is DormeTor)
            {
                // The operands are reversed so higher statuses sort first. For example, if this
                // item is Running (4) and the other is Stopped (1), Stopped.CompareTo(Running) is
                // negative, so this item comes first.
                return (obj as DormeTor).Status.CompareTo(Status);
            }

            // Objects of other types rank equal.
            return 0;
        }

        public override bool Equals(object obj)
        {
            var item = obj as DormeTor;
            if (item == null)
            {
                return false;
            }

            return item.Name == Name && item.DisplayName == DisplayName;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
