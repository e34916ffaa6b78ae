/*
 * Base for disk identifiers, fixing the letter T for every subclass.
 */
namespace Ozeki
{
    public class OzHardwareIDHDDBase : OzHardwareID
    {
        public override sealed OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.T; } protected set { } }
    }
}
