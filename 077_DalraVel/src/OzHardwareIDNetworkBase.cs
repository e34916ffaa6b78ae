/*
 * Network component with letter M; its ID string stays empty unless a subclass overrides it.
 */
namespace DalraVel {
    public class OzHardwareIDNetworkBase : OzHardwareID {
        public sealed override OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.M; } protected set { } }
    }
}
