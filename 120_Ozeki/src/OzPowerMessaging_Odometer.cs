/*
 * Adds one row to the connection's control table showing accepted, rejected and queued message
 * counts, for administrators only. The row wraps an OzGPC_OdometerLabel bound to this power's
 * connection C in a popup list with help text. That label keeps itself current when the page
 * renders and on Ajax updates.
 */
using Ozeki.OzMgmt_F;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Odometer", ShortName = "Odometer")]
    [OzA_Icon("OzIcon_postal_service/023-express-1.svg")]
    [OzA_Description("Display the total number of messages sent through the system since boot.")]
    [DataContract(Name = "OzPowerMessaging_Odometer", Namespace = "Ozeki")]
    public class OzPowerMessaging_Odometer : OzPowerOfC
    {
        public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {          
            List<OzControlTableItem> table = new List<OzControlTableItem>();

            if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
            {
                // Non-administrators receive an empty list and see no odometer row.
                table.Add(GetOdoMeterLabel());
            }
            return table;
        }
        private OzControlTableItem GetOdoMeterLabel()
        {            
            OzControlTableItem item = new OzControlTableItem();
            item.Section = "Connection";
            item.Name = "AcceptReject";
            item.Label = new OzGPC_Label("Odometer:");
            item.Label.Class = "ControlTableItemLabel";

            // A new label is built on each call to GetControlTableItems, and it reads the counters
            // from C.Msg each time it renders.
            OzGPC_OdometerLabel label = new OzGPC_OdometerLabel(C); 
            label.CSS.Text.FontSize = "12px";
            label.CSSUpdate();
            string helptext = "The number of accepted/rejected/forwarded messages since startup.";
            item.Content = new OzGPC_PopUpList(label, helptext);
            return item;
        }

        public override System.Type[] GetDependencies()
        {
            return new[] { typeof(OzPowerMessaging) };
        }
    }
}
