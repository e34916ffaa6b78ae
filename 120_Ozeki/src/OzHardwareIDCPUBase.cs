/*
 * Tags CPU identifiers with letter P and takes the ID string from the shared provider's
 * ProcessorID.
 */
namespace Ozeki
{
    public class OzHardwareIDCPUBase : OzHardwareID
    {
        public override sealed OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.P; } protected set { } }
        public override string GetHardwareIDString()
        {
            return OzCPUInformationProvider.Instance.ProcessorID;
        }
    }
}
