#region

using System.Collections.Generic;
using System.Linq;
using Ozeki.OzML.Commands.Result;
using Ozeki.OzML.Models;
using Ozeki.PBX;

#endregion

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Defines the properties and implementation of the ListExtensions command. 
    /// </summary>
    [OzA_NiceTypeName("ListExtensions")]
    [OzA_Api_CommandResponseType(typeof (OzApi_CommandResult_ListExtensions))]
    [OzA_Description("Lists configured extensions of the system.")]
    public class OzApi_Command_ListExtensions : OzApi_Command_Abstract
    {
        /// <summary>
        /// <i>Optional</i>: Filter by extension type. 
        /// </summary>
        [OzA_Api_Param("Type", "Filter by extension type. ", "Phone")]
        public string Type { get; set; }

        /// <summary>
        /// Name of the command. It is used to initialize the command. If OzML uses the command,
        /// it has to match this string.
        /// </summary>
        public override string Name => "ListExtensions";

        /// <summary>
        /// Gives a short explanation about the functionality of the command.
        /// </summary>
        public override string Description => "Lists configured extensions of the system.";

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
            OzLogger.Log(context.User.LogSource, LogLevel.Information, context + " - Listing installed extensions");

            // Connections that do not implement IOzPbxExtensionWithNumber are left out, so
            // extensions without a number never appear in the list.
            List<OzExtensionSummaryModel> extensionsModels = OzConnectionManager.Instance
                .Where(x => x is IOzPbxExtensionWithNumber)
                .Select(x => (IOzPbxExtensionWithNumber)x)
                .ToList()
                .Select(x => new OzExtensionSummaryModel(x))
                .ToList();
            
            // Completion is signalled before returning, as in the other list commands; an empty
            // list is still a success.
            OnCompleted(false);
            return new OzApi_CommandResult_ListExtensions(extensionsModels);
        }

        /// <summary>
        /// Gets the request sample of the command, which shows how to use it in API requests.
        /// </summary>
        /// <returns>API request sample.</returns>
        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=ListExtensions&Username=HTTP_User_1&Password=qwe123";
        }
    }
}
