/*
 * A container that passes its content to OzGPC_Container and adds no behaviour of its own.
 */
namespace Ozeki
{
    public class OzGPC_ManagedItemHelp : OzGPC_Container
    {
        public OzGPC_ManagedItemHelp(OzGPC content) : base(content)
        {
        }
    }
}
