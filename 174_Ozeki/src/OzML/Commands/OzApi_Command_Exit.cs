/*
 * Marks the running OzML script as finished. OnStarted logs the request, signals completion at
 * once and returns Success. The command has no parameters and no state, so it has no path that
 * fails.
 */
using System.Collections.Generic;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("Exit")]
    [OzA_Description("The Hold command is used to permanently exit from the execution of the OzML script.")]
    [OzA_Example(Title = "Simple example", Description = "This is a simple example to see the effect of the Exit command. At first the system executes the Speak and Delay commands. Then by executing the Exit command, it terminates the execution of the OzML script. Due to this, the second Speak command after Exit will not be executed.",
                ExampleCode =
                    "<Response>\r\n" +
                    "    <Speak>Exit command will be executed in 3 seconds.</Speak>\r\n" +
                    "    <Delay>3</Delay>\r\n" +
                    "    <Exit/>\r\n" +
                    "    <Speak>This command will not be executed.</Speak>\r\n" +
                    "</Response>")]
    internal class OzApi_Command_Exit : OzApi_Command_Abstract
    {
        /// <summary>
        /// Name of command.
        /// </summary>
        public override string Name
        {
            get { return "Exit"; }
        }

        /// <summary>
        /// A short description about the command. 
        /// </summary>
        public override string Description
        {
            get { return "Permanently exit from the execution of the OzML script."; }
        }

        /// <summary>
        /// True if the command can be used in OzML requests (eg. GetOzML). False, otherwise.
        /// </summary>
        public override bool RequestSupported
        {
            get { return false; }
        }

        /// <summary>
        /// True if the command can be used in OzML responses (eg. PlayTTS). False, otherwise.
        /// </summary>
        public override bool ResponseSupported
        {
            get { return true; }
        }

        /// <summary>
        /// True if the command requires a call related to it.
        /// </summary>
        public override bool NeedCall
        {
            get { return false; }
        }

        /// <summary>
        /// A list of result codes that may occur during execution of the command.
        /// Can be used to provide documentation for the API in run-time.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                // The list is empty because OnStarted has no failure path and always returns
                // Success.
                return new List<OzApi_ResponseCodes>()
                       {
                       };
            }
        }

        /// <summary>
        /// Category of the command.
        /// </summary>
        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.Misc; }
        }

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // No call or session is accessed here. The log entry and the completion signal are the
            // only effects.
            OzLogger.Log(context.User.LogSource, LogLevel.Debug, context + " - Call termination requested");
            // Completion is reported synchronously, before the Success result is returned to the
            // caller.
            OnCompleted(false);
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
        }
    }
}
