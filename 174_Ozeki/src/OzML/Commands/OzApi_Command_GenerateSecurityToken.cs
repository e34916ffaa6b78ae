/*
 * Declares the command that would turn an XML description of a client's permissions into a stored
 * security token, together with its name, flags, category and documented result codes. OnStarted
 * does not read AuthXml. It answers every call with NotImplemented and a fixed message, so no
 * token is created or stored.
 */
using System.Collections.Generic;

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Generates a security token based on the given XML which will be stored in the system and can be used to authenticate clients connecting using the javascript API.
    /// </summary>
    [OzA_NiceTypeName("GenerateSecurityToken")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("Generates a security token based on the given XML which will be stored in the system and can be used to authenticate clients connecting using the javascript API.")]
    public class OzApi_Command_GenerateSecurityToken : OzApi_Command_Abstract
    {
        /// <summary>
        /// The xml which contains the capabilities of the connecting user. The Expires tag is optional. The default token expiration time is one day.
        /// </summary>
        [OzA_Api_Param("AuthXml", "The xml which contains the capabilities of the connecting user. The Expires tag is optional. The default token expiration time is one day.",
            "<pre>&lt;?xml version=\"1.0\"?&gt;\n&lt;SecurityToken&gt;\n   &lt;Expires&gt;1200&lt;/Expires&gt;\n   &lt;AllowMessageSending&gt;True&lt;/AllowMessageSending&gt;\n   &lt;AllowIncomingCalls&gt;True&lt;/AllowIncomingCalls&gt;\n   &lt;AllowInternalOutgoingCalls&gt;True&lt;/AllowInternalOutgoingCalls&gt;\n   &lt;AllowExternalOutgoingCalls&gt;False&lt;/AllowExternalOutgoingCalls&gt;\n   &lt;AllowSessionModification&gt;False&lt;/AllowSessionModification&gt;\n   &lt;AllowInformationQueries&gt;False&lt;/AllowInformationQueries&gt;\n   &lt;AllowedAddressbookProviderIds&gt;\n       &lt;Provider&gt;8FF4C524-1699-4E0B-A5A7-CDF5A2742FCE&lt;/Provider&gt;\n       &lt;Provider&gt;075FC5A7-0368-4145-AC1E-B20883B29453&lt;/Provider&gt;\n   &lt;/AllowedAddressbookProviderIds&gt;\n&lt;/SecurityToken&gt;",
            true, true)]
        public string AuthXml { get; set; }

        /// <summary>
        /// The name of the command. Used to call the command using HTTP/S.
        /// </summary>
        public override string Name
        {
            get { return "GenerateSecurityToken"; }
        }

        /// <summary>
        /// The description of the command.
        /// </summary>
        public override string Description
        {
            get { return "Generates a security token based on the given XML which will be stored in the system and can be used to authenticate clients connecting using the javascript API."; }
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
            get { return true; }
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
            get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.MissingOrInvalidParameter, OzApi_ResponseCodes.GenericError }; }
        }

        /// <summary>
        /// The category of the command.
        /// </summary>
        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.Misc; }
        }

        /// <summary>
        /// Called when the command is started.
        /// </summary>
        /// <returns>Result of the execution of this command.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // Neither the context nor AuthXml is read. The result is returned directly, without
            // signalling completion.
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.NotImplemented, "Command not implemented");
        }
    }
}
