/*
 * Adds two speed rows to the connection's control table, one for the outgoing rate and one for the
 * incoming rate, and shows them to administrators only. Each row pairs a caption label with an
 * OzGPC_MPMLabel variant bound to this power's connection C, wrapped in a popup list with help
 * text. The labels then update themselves when the page renders and on Ajax polling. The power
 * declares OzPowerMessaging as its dependency.
 */
using Ozeki.OzMgmt_F;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Message speed display", ShortName = "Speed")]
    [OzA_Icon("OzIcon_Essentials/stopwatch-4.svg")]
    [OzA_Description("Display the speed at which messages go through this connection. The speed is displayed in MPS (Messages Per Second) or MPM (Message per Minute).")]
    [DataContract(Name = "OzPowerMessaging_MPM", Namespace = "Ozeki")]
    public class OzPowerMessaging_MPM : OzPowerOfC
    {
        public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {
            List<OzControlTableItem> table = new List<OzControlTableItem>();
            // Non-administrators get an empty list, so neither row appears for them.
            if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
            {
                table.Add(GetMPM_Out_Label()); //->Speed in MPM/Out
                table.Add(GetMPM_In_Label()); //->Speed in MPM/In
            }
           return table;
        }
    
            
        private OzControlTableItem GetMPM_Out_Label() //->Speed in MPM/Out
        {
            OzControlTableItem item = new OzControlTableItem();
            item.Section = "Connection";
            item.Name = "SpeedOut";
            item.Label = new OzGPC_Label("Speed In:");
            item.Label.Class = "ControlTableItemLabel";

            // This label reads C.Msg.MPM_Out and switches to MPS above 60 per minute. The 12px
            // font only takes effect through the CSSUpdate call that follows.
            OzGPC_MPMLabel_Out label = new OzGPC_MPMLabel_Out(C);
            label.CSS.Text.FontSize = "12px";
            label.CSSUpdate();
            string helptext = "This is the average speed of messages in Messages Per Minutes (MPM). The value is calculated using a 5 minute interval.";
            item.Content = new OzGPC_PopUpList(label, helptext);
            return item;
        }

        private OzControlTableItem GetMPM_In_Label() //->Speed in MPM/In
        {
            OzControlTableItem item = new OzControlTableItem();
            item.Section = "Connection";
            item.Name = "SpeedIn";
            item.Label = new OzGPC_Label("Speed Out:");
            item.Label.Class = "ControlTableItemLabel";

            // Reads C.Msg.MPM_In with the same formatting and font setup.
            OzGPC_MPMLabel_In label = new OzGPC_MPMLabel_In(C);
            label.CSS.Text.FontSize = "12px";
            label.CSSUpdate();
            string helptext = "This is the average speed of messages in Messages Per Minutes (MPM). The value is calculated using a 5 minute interval.";
            item.Content = new OzGPC_PopUpList(label, helptext);
            return item;
        }
        public override System.Type[] GetDependencies()
        {
            return new[] { typeof(OzPowerMessaging) };
        }
    }
}
