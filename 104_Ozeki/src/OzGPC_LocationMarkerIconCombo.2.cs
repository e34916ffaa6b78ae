/*
 * Combo box offering the icon manager's items, passing an empty string and "- Default -" to its
 * base.
 */
using Ozeki;
using Ozeki;

namespace Ozeki
{
    public class OzGPC_LocationMarkerIconCombo : OzGPC_ComboBox4ItemManager<OzLocationMarkerIcon>
    {
        public OzGPC_LocationMarkerIconCombo() 
            : base(OzLocationMarkerIcon_Manager.Instance, string.Empty, "- Default -") { }
    }
}
