/*
 * Builds a wait-for-message command from an XML element and validates it. The element's parameters
 * are first applied through the base class's SetParametersXml. A missing or empty FromConnection
 * then becomes an InvalidInputFormat error. On any failure the method returns null, and the reason
 * comes back through the out error value.
 */
using System.Xml.Linq;
using OzPBXPluginAPI;
using Ozeki.OzML.Commands;

namespace Ozeki.OzML.Factories;

internal class WaitForMsgCommandFactory : OzApi_CommandFactory {
    public WaitForMsgCommandFactory() : base(typeof(OzApi_Command_WaitForMsg), OzApi_ExecutePbx.Instance) { }
    public override OzApi_Command CreateCommand(XElement xElement, out OzApi_CommandResultStandard error) {
        return createCommand(xElement, out error);
    }

    private OzApi_Command? createCommand(XElement xElement, out OzApi_CommandResultStandard error) {
        OzApi_Command_WaitForMsg findDigitsTonePatternCommand = new(xElement);
        findDigitsTonePatternCommand = (OzApi_Command_WaitForMsg)SetParametersXml(xElement, out error, findDigitsTonePatternCommand);

        if (error.Code != (int)OzApi_ResponseCodes.Ok) {
            return null;
        }

        if (string.IsNullOrEmpty(findDigitsTonePatternCommand.FromConnection)) {
            error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidInputFormat,
                string.Format("Missing or invalid parameter '{0}' for command '{1}'", "FromConnection", findDigitsTonePatternCommand.Name));
        }

        // This is checked again because the FromConnection test above may have replaced an Ok
        // error with InvalidInputFormat.
        if (error.Code != (int)OzApi_ResponseCodes.Ok) {
            return null;
        }

        return findDigitsTonePatternCommand;
    }
}
