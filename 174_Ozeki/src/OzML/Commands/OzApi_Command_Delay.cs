/*
 * Pauses an OzML response for a whole number of seconds. OnStarted checks Time, starts a one-shot
 * System.Timers.Timer and returns Success at once. The timer's Elapsed handler later calls
 * OnCompleted, which is the point at which the delay is reported as finished. The timer is kept in
 * a field so OnCleanUp can unhook the handler and dispose it; if cleanup runs before any start,
 * the field is null and nothing happens.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Timers;
using Timer = System.Timers.Timer;
using Ozeki.Core;

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Command for delaying some time.
    /// </summary>
    [OzA_NiceTypeName("Delay")]
    [OzA_Description("The Delay command delays the next command in the response OzML with a specified time (in seconds).", Description1000 = "It is a perfect command to insert pauses between Speak commands to make the spoken text easier to understand for the client.")]
    [OzA_Example(Title = "Simple example", Description = "5 second will be delayed.",
                 ExampleCode =
        "<Response>\r\n" +
        "    <Delay>5</Delay>\r\n" +
        "</Response>")]
    [OzA_Example(Title = "Detailed example", Description = "1 second passes then the speak engine says: 'Congratulations, this is your first OzML Response command.'. After this 2 second passes and the speak engine says: 'Have a nice day!'. In the end it hangs up the phone.",
                    ExampleCode =
        "<Response>\r\n" +
        "    <Delay>1</Delay>\r\n" +
        "    <Speak>Congratulations, this is your first OzML Response command.</Speak>\r\n" +
        "    <Delay>2</Delay>\r\n" +
        "    <Speak>Have a nice day!</Speak>\r\n" +
        "    <Hangup/>\r\n" +
        "</Response>")]
    internal class OzApi_Command_Delay : OzApi_Command_Abstract
    {
        /// <summary>
        /// Whole seconds. OnStarted rejects zero and negative values, so the shortest accepted
        /// pause is one second.
        /// </summary>
        [OzA_Api_Param("Time", "Time to delay other commands, expressed in seconds.", "5", true, true)]
        public int Time { get; set; }

        /// <summary>
        /// Stays null until OnStarted passes validation. It is shared by OnStarted, the Elapsed
        /// handler and OnCleanUp.
        /// </summary>
        private System.Timers.Timer _timer;

        protected override void OnCleanUp()
        {
            if (_timer == null)
            {
                return;
            }
            try
            {
                // The handler is detached before disposing, so an Elapsed raised after this point
                // no longer reaches timer_Elapsed. Any exception during teardown is ignored, so
                // cleanup returns normally.
                _timer.Elapsed -= timer_Elapsed;
                _timer.Dispose();
            }
            catch { }
        }
        public override string Name
        {
            get { return "Delay"; }
        }
        public override string Description
        {
            get { return "Delays the next command in the response command OzML with the specified time."; }
        }

        public override bool RequestSupported
        {
            get { return false; }
        }

        public override bool ResponseSupported
        {
            get { return false; }
        }

        public override bool NeedCall
        {
            get { return false; }
        }

        public override List<OzApi_ResponseCodes> Responses
        {
            get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.MissingOrInvalidParameter }; }
        }
        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.Misc; }
        }

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            if (Time <= 0)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", "Time", Name));
            }
            OzLogger.Log(context.User.LogSource, LogLevel.Debug, context + " - Delaying by " + Time + " sec");
            // The interval is in milliseconds, so Time 5 becomes 5000.
            _timer = new Timer(Time * 1000);
            // Makes the timer one-shot. With AutoReset left true, the timer would fire every
            // interval and call OnCompleted again and again.
            _timer.AutoReset = false;
            _timer.Elapsed += timer_Elapsed;
            _timer.Start();
            // Success here means only that the delay has started. Completion is signalled later,
            // from the timer's thread.
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread once the interval has passed. It is the only place
            // where this command reports completion.
            OnCompleted(false);
        }
   }
}
