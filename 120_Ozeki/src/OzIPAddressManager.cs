/*
 * Item manager for OzIpAddressWithAdapter entries; its deletion override only forwards to the base
 * class.
 */
namespace Ozeki
{
    public class OzIPAddressManager : OzItemManager<OzIpAddressWithAdapter>
    {
        public OzIPAddressManager()
        {
        }

        protected override void CallOnItemDeleted(OzIpAddressWithAdapter i, bool raiseEvent = true)
        {
            base.CallOnItemDeleted(i, raiseEvent);
        }       
    }
}
