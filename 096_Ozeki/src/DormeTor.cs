using System;
using System.ServiceProcess;

namespace Ozeki
{
    /// <summary>
    /// Holds one service's name, display name, start mode, binary path and last known status, as
    /// plain data used by DormeTorController.
    /// </summary>
    internal class DormeTor
    {
        public string ServiceName;
        public string DisplayName;
        public ServiceStartMode StartMode;
        public string BinaryPath;
        public ServiceControllerStatus Status;

        private void updateProperties()
        {
            DormeTorController.TryQueryConfig(ServiceName, this);
        }

        /// <summary>
        /// Orders by Status in reverse, comparing the other object's status to this one. Null sorts
        /// first, and non-DormeTor objects compare equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return -1;
            if (obj is DormeTor)
                return (obj as DormeTor).Status.CompareTo(Status);
            return 0;
        }

        public override bool Equals(object obj)
        {
            DormeTor service = obj as DormeTor;
            if (service == null)
                return false;
            return (service.ServiceName == ServiceName) && (service.DisplayName == DisplayName);
        }

        /// <summary>
        /// This is based on ServiceName and DisplayName and so is consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = ServiceName == null ? 0 : ServiceName.GetHashCode();
                return hash * 31 + (DisplayName == null ? 0 : DisplayName.GetHashCode());
            }
        }

    }
}
