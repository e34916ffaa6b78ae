/*
 * Base for motherboard identifiers, fixing the letter A for every subclass.
 */
namespace Ozeki
{
    public class OzHardwareIDMotherboardBase : OzHardwareID
    {
        public override sealed OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.A; } protected set { } }
    }
}
