/*
 * Icon picker filled from the icon manager, with an empty "- Default -" entry.
 */
namespace Ozeki
{
  public class OzGPC_LocationMarkerIconCombo : OzGPC_ComboBox4ItemManager<OzLocationMarkerIcon>
  {
    public OzGPC_LocationMarkerIconCombo()
      : base(OzLocationMarkerIcon_Manager.Instance, "", "- Default -", null)
    { }
  }
}
