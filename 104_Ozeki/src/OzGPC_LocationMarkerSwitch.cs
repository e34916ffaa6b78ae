/*
 * List-cell switch that toggles a marker's MarkerEnabled flag and saves the change.
 */
namespace Ozeki
{
  public class OzGPC_LocationMarkerSwitch : OzGPC_SwitchButton
  {
    private OzLocationMarker _marker;

    public OzGPC_LocationMarkerSwitch(OzLocationMarker marker)
    {
      _marker = marker;
      IsChecked = _marker.MarkerEnabled;
    }

    /// <summary>
    /// After the base handling, the new state is copied to the marker and passed to its item
    /// manager's MasterUpdate, when that manager is an OzItemManager.
    /// </summary>
    protected override void CallOnInputValueChange(OzAjaxUpdateArgs e)
    {
      base.CallOnInputValueChange(e);
      if (_marker == null) return;
      _marker.MarkerEnabled = IsChecked;
      (_marker.M.GetItemManager() as OzItemManager)?.MasterUpdate(_marker);
    }
  }
}
