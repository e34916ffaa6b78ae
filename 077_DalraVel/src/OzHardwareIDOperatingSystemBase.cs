/*
 * Operating-system component with letter O. Its ID string is whatever GetSerialNumber returns,
 * which is empty here. Subclasses supply the actual serial number and install date by overriding
 * these methods.
 */
using System;

namespace DalraVel {
    public class OzHardwareIDOperatingSystemBase : OzHardwareID {
        public sealed override OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.O; } protected set { } }

        public virtual string GetInstallDate() {
            return String.Empty;
        }

        public virtual string GetSerialNumber() {
            return String.Empty;
        }

        public override string GetHardwareIDString() {
            return GetSerialNumber();
        }
    }
}
