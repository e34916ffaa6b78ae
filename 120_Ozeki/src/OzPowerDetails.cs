/*
 * Declares a power with a drill icon and the display names "Power details" and "Powers", and
 * overrides Start to call installDetailsButton.
 */
using Ozeki;

namespace Ozeki {
    [OzA_Icon ("OzIcon_manufacturing/007-drill.svg")]
    [OzA_NiceTypeName ("Power details", Plural="Powers", ShortName="Powers")]
    [System.Runtime.Serialization.DataContract (Name = "OzPowerDetails", Namespace = "Ozeki")]
    public class OzPowerDetails : OzPower {
        protected override void Start() {
            installDetailsButton();
        }

        private void installDetailsButton() {

        }
    }
}
