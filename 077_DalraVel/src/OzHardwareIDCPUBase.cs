/*
 * CPU component with letter P. Its ID string is the processor ID from a new Windows WMI provider,
 * built on each call.
 */
namespace DalraVel {
    public class OzHardwareIDCPUBase : OzHardwareID {
        public sealed override OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.P; } protected set { } }

        public override string GetHardwareIDString() {
            return new OzCPUInformationProvider_Windows().ProcessorID;
        }
    }
}
