/*
 * Base for kernel-origin-time identifiers, fixing the letter D for every subclass.
 */
namespace Ozeki
{
    public class OzHardwareIDKernelOriginTimeBase : OzHardwareID
    {
        public override sealed OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.D; } protected set { } }
    }
}
