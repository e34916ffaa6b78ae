/*
 * Base for memory identifiers, fixing the letter R for every subclass.
 */
namespace Ozeki
{
    public class OzHardwareIDMemoryBase : OzHardwareID
    {
        public override sealed OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.R; } protected set { } }

    }
}
