/*
 * List-cell switch bound to one marker: it starts from the marker's enabled flag, and each toggle
 * writes the new state back and, when the marker's manager is an OzItemManager, calls MasterUpdate
 * for the marker.
 */
using Ozeki;
using Ozeki;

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

        protected override void CallOnInputValueChange(OzAjaxUpdateArgs e)
        {
            base.CallOnInputValueChange(e);

            if (_marker == null)
                return;

            _marker.MarkerEnabled = IsChecked;

            var manager = _marker.M.GetItemManager() as OzItemManager;
            if (manager != null)
                manager.MasterUpdate(_marker, true);
        }
    }
}
