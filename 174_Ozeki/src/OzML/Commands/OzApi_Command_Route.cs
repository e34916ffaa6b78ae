/*
 * Declares the Route command used in OzML responses to routing interception notifications, with
 * its destination, ring time, dialed number and caller ID parameters, plus the examples and
 * metadata used to document it. The metadata marks it as usable in responses but not in requests,
 * and as not needing a call. Running the command performs no routing through this class: OnStarted
 * completes at once and returns NotAllowedHere, the only code listed in Responses.
 */
namespace Ozeki.OzML.Commands
{
    using System.Collections.Generic;
    using Ozeki.Common;
    using Ozeki.Ext.Api.Http;
    using Ozeki.OzML;
    using Ozeki.PBX;
    using Ozeki.VoIP;

    /// <summary>
    /// The 'Route' command.
    /// </summary>
    [OzA_NiceTypeName("Route")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("The Route command routes a phone call in response to the <a href=\"http://www.phone-docs.example/voip-notifications-of-phone-system-xe-pbx-http-api-201.html\" target=\"_blank\">RoutingInterception notification</a>.", Description1000 = "By routing calls you can call another number if the call wasn't answered for a specified time. For example if John can't pick up the phone in 20 seconds it will be routed to Michael and he gets 30 seconds to pick it up if not it will be routed to Jessy. In all the examples below, the caller is 1442, the callee is 81234567.")]
    [OzA_Example(Title = "Example 1", Description = "If the Destination parameter is blank, the call gets disconnected, i.e the caller will be rejected.", ExampleCode = example1)]
    [OzA_Example(Title = "Example 2", Description = "Routes the call to 1000 and rings the phone for a maximum of 30 seconds.<br>(The CallerId is 1442, the DialedNumber is 81234567.)", ExampleCode = example2)]
    [OzA_Example(Title = "Example 3", Description = "If you call an external number, you should provide the name of the outisde line as Destination.", ExampleCode = example3)]
    [OzA_Example(Title = "Example 4", Description = "If there is a DialedNumber parameter, that particular number will be called through the VoIP Provider connection.<br>(The CallerId is 1442, the DialedNumber is 234567.)", ExampleCode = example4)]
    [OzA_Example(Title = "Example 5", Description = "If you provide a CallerId, that Caller ID will be displayed for the callee as the caller. In order for the VoIP Providers to accept this setting option, you should make sure to validate that the given phone number is yours. This way VoIP Providers can ensure that you cannot make calls in the name of another person.<br>(The CallerId is 1500, the DialedNumber is 81234567.)", ExampleCode = example5)]
    [OzA_Example(Title = "Example 6", Description = "If you return a completely empty string, the rules set on the PBX will run and you will not deal with the current call on your webserver.")]
    public class OzApi_Command_Route : OzApi_Command_Abstract
    {
        #region Examples

        // Example scripts referenced by the OzA_Example attributes; they must be consts because
        // attribute arguments need compile-time constants. Example 1 uses an empty Destination,
        // which the attribute text describes as rejecting the caller.
        private const string example1 = "<Response>\r\n    <Route Destination=\"\"/>\r\n</Response>";
        private const string example2 = "<Response>\r\n    <Route RingTime=\"30\" Destination=\"1000\"/>\r\n</Response>";
        private const string example3 = "<Response>\r\n     <Route RingTime=\"30\" Destination=\"voipservice1\"/>\r\n</Response>";
        private const string example4 = "<Response>\r\n    <Route RingTime=\"30\" Destination=\"voipservice1\" DialedNumber=\"234567\"/>\r\n</Response>";
        private const string example5 = "<Response>\r\n    <Route RingTime=\"30\" Destination=\"voipservice1\" CallerId=\"1500\"/>\r\n</Response>";

        // Documentation text naming the notification this command answers, kept as a const next to
        // the examples.
        private const string usedInNotify = "Route command is used in OzML responses to this notification: RoutingInterception.";

        #endregion

        /// <summary>
        /// The destination to route the call to.
        /// </summary>
        [OzA_Api_Param("Destination", "Extension to route the call to", "100", false, true)]
        public string Destination
        { get; set; }

        /// <summary>
        /// The ring time to call the destination in seconds.
        /// </summary>
        [OzA_Api_Param("RingTime", "For how many seconds calling the destination.", "30", false, false)]
        public int RingTime
        { get; set; }

        /// <summary>
        /// The dialed number.
        /// </summary>
        [OzA_Api_Param("DialedNumber", "This parameter determines which number should be called.", "1001", false, false)]
        public string DialedNumber
        { get; set; }

        /// <summary>
        /// The caller ID.
        /// </summary>
        [OzA_Api_Param("CallerId", "The information the callee receives about the identity of the caller, i.e. what the callee should see regarding who calls.", "1000", false, false)]
        public string CallerId
        { get; set; }

        #region IExtensionCommand Members

        /// <summary>
        /// Name getter.
        /// </summary>
        public override string Name
        {
            get { return "Route"; }
        }

        /// <summary>
        /// Description getter.
        /// </summary>
        public override string Description
        {
            get { return "Routes a call in response to call interception notification."; }
        }

        /// <summary>
        /// Request supported getter.
        /// </summary>
        public override bool RequestSupported
        {
            // False marks the command as not usable as a request, unlike Request, which reports
            // true for both flags.
            get { return false; }
        }

        /// <summary>
        /// Response supported getter.
        /// </summary>
        public override bool ResponseSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Need call getter.
        /// </summary>
        public override bool NeedCall
        {
            // Consistent with OnStarted, which never reads the context passed to it.
            get { return false; }
        }

        /// <summary>
        /// What are the possible return values getter.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                // Only NotAllowedHere is listed because it is the single result OnStarted can
                // produce.
                return new List<OzApi_ResponseCodes>() { 
                    OzApi_ResponseCodes.NotAllowedHere 
                };
            }
        }

        /// <summary>
        /// Command category
        /// </summary>
        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.Routing; }
        }

        /// <summary>
        /// What to do if the command was started.
        /// </summary>
        public override  OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            // The context and all parameters are ignored; completion is signalled before the
            // result is returned, and every invocation returns NotAllowedHere with the message
            // "This command cannot be used here: Route".
            OnCompleted(false);
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.NotAllowedHere, "This command cannot be used here: " + Name);
        }

        #endregion
    }
}
