/*
 * Declares the RemoveConfig request command, which takes an ExtensionId parameter and describes
 * itself as removing that extension's configuration. OnStarted returns an Unknow_command result
 * carrying the command name for every input and changes no configuration.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.VoIP;


namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// RemoveConfig command.
    /// </summary>
    [OzA_NiceTypeName("RemoveConfig")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("Removes an extension configuration from the system.")]
    public class OzApi_Command_RemoveConfig : OzApi_Command_Abstract
    {
        /// <summary>
        /// Extension id.
        /// </summary>
        [OzA_Api_Param("ExtensionId", "ID of the extension which configuration will be deleted.",
                       "100", true, false)]
        public string ExtensionId { get; set; }

        #region Implementation of OzApi_Command

        public override string Name
        {
            get { return "RemoveConfig"; }
        }

        public override string Description
        {
            get { return "Removes an extension configuration from the system."; }
        }

        public override bool RequestSupported
        {
            get { return true; }
        }

        /// <summary>
        /// False means the command is accepted only as a direct request, never inside an OzML
        /// response.
        /// </summary>
        public override bool ResponseSupported
        {
            get { return false; }
        }

        public override bool NeedCall
        {
            // Needs no call, since the command is aimed at a configuration rather than a call.
            get { return false; }
        }

        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                return new List<OzApi_ResponseCodes> { OzApi_ResponseCodes.The_extension_configuration_removed_successfully };
            }
        }

        public override OzApi_CommandCategory Category
        {
            get
            {
                return OzApi_CommandCategory.ThirdPartyCallControl;
            }
        }

        /// <summary>
        /// Every input, whatever the context or ExtensionId, gets Unknow_command with the command
        /// name as its message.
        /// </summary>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Unknow_command, Name);
        }

        #endregion
    }
}
