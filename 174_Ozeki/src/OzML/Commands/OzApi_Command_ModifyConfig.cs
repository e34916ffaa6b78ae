#region

using System.Collections.Generic;
using Ozeki.OzML.Commands;
using Ozeki.PBX;

#endregion

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// The parameters and response codes are declared for the documentation, but OnStarted ignores
    /// them.
    /// </summary>
    [OzA_NiceTypeName("ModifyConfig")]
    [OzA_Api_CommandResponseType(typeof (OzApi_CommandResultStandard))]
    [OzA_Description("Modifies already existing extension configuration in the system.")]
    public class OzApi_Command_ModifyConfig : OzApi_Command_Abstract
    {
        /// <summary>
        /// Extension type of the configuration XML to be modified. The available extension types can be requested with ListExtensionTypes command.
        /// </summary>
        [OzA_Api_Param("ExtensionType", "Extension type of the configuration XML to be modified. The available extension types can be requested with ListExtensionTypes command.", "SIP", true)]
        public string ExtensionType { get; set; }

        /// <summary>
        /// Extension configuration to modify. This parameter must be in XML format recognized by the system, and need to be URL encoded.
        /// </summary>
        [OzA_Api_Param("ConfigXML", "Extension configuration to modify. This parameter must be in XML format recognized by the system, and need to be URL encoded.",
            "<Config knownType=\"SIPExtensionInfo\">\n" +
            "    <AuthorizationName>100</AuthorizationName>\n" +
            "    <Password>100</Password>\n" +
            "    <Username>100</Username>\n" +
            "    <Enabled>false</Enabled>\n" +
            "    <ID>100</ID>\n" +
            "    <UserID>user1000</UserID>\n" +
            "</Config>", true)]
        public string ConfigXML { get; set; }

        /// <summary>
        /// Name of the command. It is used to initialize the command. If OzML uses the command,
        /// it has to match this string.
        /// </summary>
        public override string Name => "ModifyConfig";

        /// <summary>
        /// Gives a short explanation about the functionality of the command.
        /// </summary>
        public override string Description => "Modifies already existing extension configuration in the system.";

        /// <summary>
        /// Gets the value if the command can be built in request as an element.
        /// </summary>
        public override bool RequestSupported => true;

        /// <summary>
        ///  Gets the value if the command can be built in response as an element.
        /// </summary>
        public override bool ResponseSupported => false;

        /// <summary>
        /// Gets if the command needs a call to run.
        /// True if yes.
        /// </summary>
        public override bool NeedCall => false;

        /// <summary>
        /// Gets the possible responses of the command.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses =>
            new List<OzApi_ResponseCodes>()
            {
                OzApi_ResponseCodes.ExtensionNotFound_701,
                OzApi_ResponseCodes.InvalidConfiguration_702
            };

        /// <summary>
        /// Gets the category of the command. Command categories are used in the Response Code Configuration partial view.
        /// </summary>
        public override OzApi_CommandCategory Category => OzApi_CommandCategory.SystemConfiguration;

        /// <summary>
        /// This function is called when the command starts.
        /// </summary>
        /// <param name="context">Context of the command, it contains information about the OzML process in which the command is called, caller, etc.</param>
        /// <returns>The result of the command.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // Every call returns NotImplemented_404 without reading ExtensionType or ConfigXML, so
            // the declared 701 and 702 codes are never produced. OnCompleted is not called here,
            // unlike the other commands.
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.NotImplemented_404, Name);
        }
    }
}
