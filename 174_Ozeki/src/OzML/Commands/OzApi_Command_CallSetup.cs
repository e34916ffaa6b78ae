/*
 * Sets up a call between two numbers. It checks that Caller and Callee are both given, then
 * creates a server call from the system extension to Callee. That call goes to a
 * CallSetupCallHandler together with the call manager and this command, and OK is returned as soon
 * as handling has started. The command itself finishes only when the handler raises Completed.
 * Each started handler is kept in a shared list until then, and is removed in the Completed
 * handler just before OnCompleted.
 */
using Ozeki.Common;
using Ozeki.Logs;
using Ozeki.PBX;
using Ozeki.VoIP;
using System;
using System.Collections.Generic;

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Sets up a call between two given telephone numbers.
    /// </summary>
    [OzA_NiceTypeName("CallSetup")]
    [OzA_Description("Setup a call between two given telephone numbers.")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Example(Title = "Simple example",
                 Description = "",
                 ExampleCode = simpleExample)]
    public class OzApi_Command_CallSetup : OzApi_Command_Abstract
    {
        private readonly IExtensionContainer _extensionContainer;
        private readonly IPBXCallFactory _callFactory;
        private readonly ICallManager _callManager;
        /// <summary>
        /// Keeps each started handler referenced while its call is being set up; entries are
        /// removed in callHandler_OnCompleted.
        /// </summary>
        private readonly ConcurrentList<CallSetupCallHandler> handlers;
        IPBXCall _call;

        const string simpleExample =
@"<Response>
    <Call Caller='101' Callee='102'/>
</Response>";

        /// <summary>
        /// Phone number of the callee.
        /// </summary>
        [OzA_Api_Param("Callee",
                       "Phone number of the callee.",
                       "101", true, false)]
        public string Callee { get; set; }
        /// <summary>
        /// Required like Callee; OnStarted rejects the command when it is null or empty.
        /// </summary>
        [OzA_Api_Param("Caller",
                       "Phone number of the caller, which will be displayed on the called side.",
                       "102", true, false)]
        public string Caller { get; set; }

        /// <summary>
        /// This URL will be requested if any errors occur during the call.
        /// </summary>
        [OzA_Api_Param("ErrorUrl",
                       "This URL will be requested if any errors occur during the call.",
                       "http://yourapp.com/error.php", false, false)]
        public string ErrorUrl { get; set; }

        public override string Name
        {
            get { return "CallSetup"; }
        }

        /// <summary>
        /// Command description.
        /// </summary>
        public override string Description
        {
            get
            {
                return "Setup a call between two given telephone numbers.";
            }
        }

        public override bool RequestSupported
        {
            get { return true; }
        }
        public override bool ResponseSupported
        {
            get { return true; }
        }

        public override bool NeedCall
        {
            get { return false; }
        }

        /// <summary>
        /// Command supported response codes.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                return new List<OzApi_ResponseCodes>()
                           {
                               OzApi_ResponseCodes.CallSetupFailed
                           };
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
        /// Calls a specified number.
        /// </summary>
        /// <param name="context"></param>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // Callee is checked before Caller, so when both are missing only the callee error is
            // returned.
            if (string.IsNullOrEmpty(Callee))
            {
                return new OzApi_CommandResultStandard(
                                OzApi_ResponseCodes.InvalidParameter,
                                $"Missing or invalid parameter 'callee' for command '{Name}'");
            }
            if (string.IsNullOrEmpty(Caller))
            {
                return new OzApi_CommandResultStandard(
                                OzApi_ResponseCodes.InvalidParameter,
                                $"Missing or invalid parameter 'caller' for command '{Name}'");
            }

            // Only Callee is given to the factory here, and the call is owned by the system
            // extension rather than by any API extension. A null result means the call could not
            // be created, which is reported as CallSetupFailed.
            _call = _callFactory.CreateServerCall(OzSystemExtension.Instance, Callee);
            if (_call == null)
            {
                //Ha nem jött létre hívás objektum, akkor hiba történt
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.CallSetupFailed);
            }

            // The handler receives this command as well as the call and the call manager. The
            // Completed subscription is made before Handle runs, so a completion raised during
            // Handle is not missed.
            var callHandler = new CallSetupCallHandler(_call, _callManager, this);
            callHandler.Completed += callHandler_OnCompleted;

            // Added before Handle starts, so the removal in callHandler_OnCompleted can find the
            // entry even if the handler finishes right away.
            handlers.Add(callHandler);
            callHandler.Handle();
            
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
        }

        /// <summary>
        /// Removes the finished handler from the list before ending the command, so no reference to
        /// it outlives the call setup.
        /// </summary>
        private void callHandler_OnCompleted(object sender, EventArgs eventArgs)
        {
            handlers.TryRemove(sender as CallSetupCallHandler);
            OnCompleted(false);
        }

        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=CallSetup&Caller=101&Callee=103&Username=HTTP_User_1&Password=qwe123";
        }

        /// <summary>
        /// All three dependencies are the PBX-wide singleton instances, and the handler list is
        /// created here so it exists before OnStarted adds to it.
        /// </summary>
        public OzApi_Command_CallSetup()
        {
            _extensionContainer = OzPbxExtensionManager.Instance;
            _callFactory = OzFeaturePbxCallFactory.Instance;
            _callManager = OzPbxCallManager.Instance;
            handlers = new ConcurrentList<CallSetupCallHandler>();
        }
    }
}
