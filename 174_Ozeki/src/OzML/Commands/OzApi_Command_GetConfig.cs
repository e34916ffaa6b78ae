/*
 * Declares a request-only command that takes an extension ID, with its own result type named in
 * the response-type attribute. OnStarted does not look up ExtensionId. Every call returns a
 * NotFound result whose message is the command name.
 */
using System.Collections.Generic;

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Get configuration for an extension from the system.
    /// </summary>
    [OzA_NiceTypeName("GetConfig")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResult_GetConfig))]
    [OzA_Description("Gets an extension configuration from the system. In the response the configuration XML for the given extension will be returned between the Config nodes.")]
    public class OzApi_Command_GetConfig : OzApi_Command_Abstract
    {
        /// <summary>
        /// ID of the extension to get configurations of.
        /// </summary>
        [OzA_Api_Param("ExtensionId", "ID of the extension which configuration will be requested.", "100", true, false)]
        public string ExtensionId { get; set; }

        /// <summary>
        /// The name of the command. Used to call the command using HTTP/S.
        /// </summary>
        public override string Name
        {
            get { return "GetConfig"; }
        }

        /// <summary>
        /// The description of the command.
        /// </summary>
        public override string Description
        {
            get { return "Gets an extension configuration from the system. In the response the configuration XML for the given extension will be returned between the Config nodes."; }
        }

        /// <summary>
        /// True, if the command can be used in requests with GetOzML command. False otherwise.
        /// </summary>
        public override bool RequestSupported
        {
            get { return true; }
        }

        /// <summary>
        /// True, if the command can be used in responses comming from the servers. False otherwise.
        /// </summary>
        public override bool ResponseSupported
        {
            get { return false; }
        }

        /// <summary>
        /// True, if the command can be used in scenarios where the command has to be connected to a call. False otherwise.
        /// </summary>
        public override bool NeedCall
        {
            get { return false; }
        }

        /// <summary>
        /// The list of possible responses.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.ExtensionNotFound }; }
        }

        /// <summary>
        /// The category of the command.
        /// </summary>
        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.SystemConfiguration; }
        }

        /// <summary>
        /// Called when the command is started.
        /// </summary>
        /// <returns>Result of the execution of this command.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // The message text is the command name, not the requested ExtensionId. No completion
            // is signalled.
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.NotFound, Name);
        }
    }
}
