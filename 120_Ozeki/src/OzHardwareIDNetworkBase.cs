/*
 * Base for network identifiers, fixing the letter M for every subclass.
 */
namespace Ozeki
{
    public class OzHardwareIDNetworkBase : OzHardwareID
    {
        public override sealed OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.M; } protected set { } }
    }
}
