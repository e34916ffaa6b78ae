/*
 * Builds ReceiveAlarmNotification commands and requires a <Received> child: the command is built
 * from that child, then the outer element's parameters are applied.
 */
using System.Xml.Linq;
using Ozeki.OzML.Commands;

namespace Ozeki.OzML.Factories
{
    class ReceivedAlarmNotificationFactory : OzApi_CommandFactory
    {
        public ReceivedAlarmNotificationFactory()
            : base(typeof(OzApi_Command_ReceiveAlarmNotification), OzApi_ExecutePbx.Instance)
        {
        }

        public override OzApi_Command CreateCommand(XElement xElement, out OzApi_CommandResultStandard error)
        {
            var xReceived = xElement.Element("Received");
            // Element("Received") returns the first direct child with exactly that name; without
            // one, the factory reports Method_Parameter_Mismatch and returns null.
            if (!xElement.HasElements
                || xReceived == null)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Method_Parameter_Mismatch,
                    $"Missing or invalid parameter '{"Received node"}' for command '{"ReceiveAlarmNotification"}'");
                return null;
            }
            var cmd = new OzApi_Command_ReceiveAlarmNotification(xReceived);
            // The command from SetParametersXml is returned whatever the error says, so callers
            // have to check error.Code themselves.
            cmd = (OzApi_Command_ReceiveAlarmNotification) SetParametersXml(xElement, out error, cmd);
            return cmd;
        }
    }
}
