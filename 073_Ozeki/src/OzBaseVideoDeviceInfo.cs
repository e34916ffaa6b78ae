using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using Ozeki.Media;

using Ozeki.Camera;

namespace Ozeki
{
    /// <summary>
    /// Information about the device containing name and capabilities
    /// </summary>
    [DataContract(Name = "OzBaseVideoDeviceInfo", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    public class OzBaseVideoDeviceInfo
    {
        static OzBaseVideoDeviceInfo()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzBaseVideoDeviceInfo));
        }

        private static Type[] _knownTypes = null;

        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }

        /// <summary>
        /// Device index on the system, -1 if not a system-defined device
        /// </summary>
        [DataMember]
        public virtual int DeviceID { get; protected set; }

        /// <summary>
        /// Device name provided by the system
        /// </summary>
        [DataMember]
        public virtual string Name { get; protected set; }

        /// <summary>
        /// Determines wether this device uses the legacy DirectShow driver
        /// </summary>
        [DataMember]
        public virtual bool IsLegacy { get; protected set; }

        /// <summary>
        /// All of the available resolution and framerate combinations as <see cref="OzBaseVideoCapability"/>
        /// </summary>
        /// <remarks>When the device is only an IP camera or can't provide such information, the list may be empty</remarks>
        [DataMember]
        public virtual List<OzBaseVideoCapability> Capabilities { get; protected set; }

        /// <summary>
        /// A string to build the object with in the factory
        /// </summary>
        [DataMember]
        public virtual string MonikerString { get; protected set; }

        /// <summary>
        /// Construct a new instance of <see cref="OzBaseVideoDeviceInfo"/>
        /// </summary>
        public OzBaseVideoDeviceInfo() { }

        public override string ToString()
        {
            // Example: "Cam_0"; names without a system index show as "_-1".
            return Name + "_" + DeviceID.ToString();
        }

        public override bool Equals(object obj)
        {
            OzBaseVideoDeviceInfo o = obj as OzBaseVideoDeviceInfo;
            if (o == null)
            {
                return false;
            }
            // Devices are equal by moniker only, whatever their name or index; a null moniker on
            // this side throws.
            return this.MonikerString.Equals(o.MonikerString);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: the moniker alone.
            return MonikerString == null ? 0 : MonikerString.GetHashCode();
        }
    }
}
