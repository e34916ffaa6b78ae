#region

using System.Collections.Generic;
using System.Linq;
using Ozeki.OzML.Commands.Result;
using Ozeki.PBX;
using Ozeki.VoIP;
using OzActiveCallModel = Ozeki.OzML.Models.OzActiveCallModel;

#endregion

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Defines the properties and implementation of the ListActiveCalls command. 
    /// </summary>
    [OzA_NiceTypeName("ListActiveCalls")]
    [OzA_Api_CommandResponseType(typeof (OzApi_CommandResult_ListActiveCalls))]
    [OzA_Description("List calls in progress in the system with detailed information.")]
    public class OzApi_Command_ListActiveCalls : OzApi_Command_Abstract
    {
        #region Fields

        /// <summary>
        /// Typed as the interface, so only ActiveSessions from ICallManager is relied on here.
        /// </summary>
        private readonly ICallManager callManager;

        #endregion

        /// <summary>
        /// Name of the command. It is used to initialize the command. If OzML uses the command,
        /// it has to match this string.
        /// </summary>
        public override string Name => "ListActiveCalls";

        /// <summary>
        /// Gives a short explanation about the functionality of the command.
        /// </summary>
        public override string Description => "List calls in progress in the system with detailed information.";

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
                OzApi_ResponseCodes.ExtensionNotRegistered_601
            };

        /// <summary>
        /// Gets the category of the command. Command categories are used in the Response Code Configuration partial view.
        /// </summary>
        public override OzApi_CommandCategory Category => OzApi_CommandCategory.ThirdPartyCallControl;

        /// <summary>
        /// The manager is taken from the shared singleton once per command instance, so every
        /// instance lists the same system-wide sessions.
        /// </summary>
        public OzApi_Command_ListActiveCalls()
        {
            callManager = OzPbxCallManager.Instance;
        }

        /// <summary>
        /// This function is called when the command starts.
        /// </summary>
        /// <param name="context">Context of the command, it contains information about the OzML process in which the command is called, caller, etc.</param>
        /// <returns>The result of the command.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // Logged before the listing, so the entry appears even if building the list throws.
            OzLogger.Log(context.User.LogSource, LogLevel.Information, context + " - Listing active calls");

            // Each active session is turned into a model right away, so the result is a snapshot
            // taken at call time, not a live view.
            List<OzActiveCallModel> calls = callManager.ActiveSessions.Select(x => new OzActiveCallModel(x)).ToList();

            OnCompleted(false);
            return new OzApi_CommandResult_ListActiveCalls(calls);
        }

        /// <summary>
        /// Gets the request sample of the command, which shows how to use it in API requests.
        /// </summary>
        /// <returns>API request sample.</returns>
        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=ListActiveCalls&Username=HTTP_User_1&Password=qwe123";
        }
    }
}
