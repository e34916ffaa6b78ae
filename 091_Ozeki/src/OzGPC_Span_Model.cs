/*
 * A container model that switches its tag to span on construction.
 */
namespace Ozeki
{
    public class OzGPC_Span_Model : OzGPC_Container_Model
    {
        public OzGPC_Span_Model()
        {
            Tag = "span";
        }
    }
}
