/*
 * Mass-storage component with letter T; it keeps its base class's empty ID string.
 */
namespace DalraVel {
    public class OzHardwareIDHDDBase : OzHardwareID {
        public sealed override OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.T; } protected set { } }
    }
}
