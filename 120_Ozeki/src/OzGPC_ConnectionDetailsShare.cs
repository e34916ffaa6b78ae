/*
 * A list component that only keeps the connection it was built with.
 */
namespace Ozeki
{
    public class OzGPC_ConnectionDetailsShare : OzGPC_List
    {
        OzC C;
        public OzGPC_ConnectionDetailsShare(OzC c)
        {
            C = c;
        }
    }
}
