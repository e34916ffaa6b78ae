#region

using System.Collections.Generic;
using Ozeki.OzML.Commands.Result;
using Ozeki.PBX;

#endregion

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Defines the properties and implementation of the ListExtensionTypes command. 
    /// </summary>
    [OzA_NiceTypeName("ListExtensionTypes")]
    [OzA_Api_CommandResponseType(typeof (OzApi_CommandResult_ListExtensionTypes))]
    [OzA_Description("Lists available extension types in the system.")]
    public class OzApi_Command_ListExtensionTypes : OzApi_Command_Abstract
    {
        /// <summary>
        /// Name of the command. It is used to initialize the command. If OzML uses the command,
        /// it has to match this string.
        /// </summary>
        public override string Name => "ListExtensionTypes";

        /// <summary>
        /// Gives a short explanation about the functionality of the command.
        /// </summary>
        public override string Description => "Lists available extension types in the system.";

        /// <summary>
        /// Gets the value if the command can be built in request as an element.
        /// </summary>
        public override bool RequestSupported => true;

        /// <summary>
        ///  Gets the value if the command can be built in response as an element.
        /// </summary>
        public override bool ResponseSupported => true;

        /// <summary>
        /// Gets if the command needs a call to run.
        /// True if yes.
        /// </summary>
        public override bool NeedCall => false;

        /// <summary>
        /// Gets the possible responses of the command.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses => new List<OzApi_ResponseCodes>();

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
            OzLogger.Log(context.User.LogSource, LogLevel.Information, context + " - Listing extension types");

            List<string> extensions = new List<string>();

            // Types come from the extension app registry, in the order the registry returns them.
            foreach (var @class in (OzTypeSelector_Reg<OzC_PbxExtensionApp>.GetRegisteredTypeList()))
            {
                // The nice name from the OzA_NiceTypeName attribute is the value clients pass as
                // ExtensionType to ModifyConfig.
                string niceName = OzA_NiceTypeName.GetName(@class);
                // Two registered types with the same nice name would both be added, so the list
                // can hold duplicates.
                extensions.Add(niceName);
            }
            
            OnCompleted(false);
            return new OzApi_CommandResult_ListExtensionTypes(extensions);
        }

        /// <summary>
        /// Gets the request sample of the command, which shows how to use it in API requests.
        /// </summary>
        /// <returns>API request sample.</returns>
        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=ListExtensionTypes&Username=HTTP_User_1&Password=qwe123";
        }
    }
}
