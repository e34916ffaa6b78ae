/*
 * Base class for one STATUS item. Q is the folder queue and is set before CreateResponse runs. The
 * base version returns an empty string.
 */
namespace Ozeki
{
    internal class OzImapStatusFlag
    {
        public OzQueue Q;

        public virtual string CreateResponse()
        {
            return "";
        }
    }
}
