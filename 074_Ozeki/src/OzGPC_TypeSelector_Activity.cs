/*
 * Type selector for activities; the business feature registers it as the activity type selector.
 */
namespace Ozeki
{
    public class OzGPC_TypeSelector_Activity : OzTypeSelector_Reg<OzActivity>
    {
        public OzGPC_TypeSelector_Activity() : base()
        {
        }
    }
}
