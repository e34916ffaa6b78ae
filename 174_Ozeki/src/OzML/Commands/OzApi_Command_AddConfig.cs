/*
 * Declares the AddConfig API command, whose parameters and metadata describe adding an extension
 * configuration, while its execution only reports that the command is reserved. The attributes and
 * overridden properties supply the command's documentation and flags. ExtensionType and ConfigXML
 * can be set, but OnStarted never reads them.
 */
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("AddConfig")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("Adds an extension configuration to the system.")]
    public class OzApi_Command_AddConfig : OzApi_Command_Abstract
    {
        [OzA_Api_Param("ExtensionType", "Extension type of the configuration XML to be saved. The available extension types can be requested with ListExtensionTypes command.", "SIP", true, false)]
        public string ExtensionType
        {
            get;
            set;
        }

        [OzA_Api_Param("ConfigXML", "Extension configuration to add to the system. This parameter must be in XML format recognized by the system, and need to be URL encoded.",
                  "<pre>&lt;Config knownType=\"SIPExtensionInfo\">\n" +
                     "    &lt;AuthorizationName>100&lt;/AuthorizationName>\n" +
                     "    &lt;Password>100&lt;/Password>\n" +
                     "    &lt;Username>100&lt;/Username>\n" +
                     "    &lt;Enabled>false&lt;/Enabled>\n" +
                     "    &lt;ID>100&lt;/ID>\n" +
                     "    &lt;UserID>user1000&lt;/UserID>\n" +
                     "&lt;/Config></pre>", true, false)]
        public string ConfigXML
        {
            get;
            set;
        }

		public override string Name
		{
			get
			{
				return "AddConfig";
			}
		}

		public override string Description
		{
			get
			{
				return "Adds an extension configuration to the system.";
			}
		}

		/// <summary>
		/// Advertised as usable in a direct request but not inside an OzML response.
		/// </summary>
		public override bool RequestSupported
		{
			get
			{
				return true;
			}
		}

        public override bool ResponseSupported
        {
            get
            {
                return false;
            }
        }

        public override bool NeedCall
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the failure codes the command documents; OnStarted as written returns neither of
        /// them.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                return new List<OzApi_ResponseCodes>()
                {
					OzApi_ResponseCodes.AddConfigFailed,
					OzApi_ResponseCodes.ConfigTypeNotRecognized
                };
            }
        }

        public override OzApi_CommandCategory Category
        {
			get { return OzApi_CommandCategory.SystemConfiguration; }
        }

        /// <summary>
        /// Returns NotSupportedReservedForFutureUse with the command name and never calls
        /// OnCompleted, so no completion event follows.
        /// </summary>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.NotSupportedReservedForFutureUse, this.Name);
        }
    }
}
