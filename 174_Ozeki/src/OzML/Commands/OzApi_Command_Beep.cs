/*
 * Implements the Beep OzML element, which plays a tone into the current call. OnStarted accepts
 * only a PBX context that has a call. It logs the action, wires a tone player to the call's audio
 * and starts it, then completes at once and reports Success.
 */
using System.Collections.Generic;
using Ozeki.Media;
using Ozeki.PBX;
using Ozeki.VoIP;
using Ozeki.Common;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("Beep")]
    [OzA_Description("Plays a beep sound.")]
    [OzA_Example(
        Title = "Simple example",
        Description = "The following example plays a beep sound to the caller.",
        ExampleCode = simpleExample
        )]
    public class OzApi_Command_Beep : OzApi_Command_Abstract
    {
        const string simpleExample =
            "<Response>\r\n" +
            "    <Speak>You will hear a beep sound.</Speak>\r\n" +
            "    <Beep/>\r\n" +
            "</Response>";

        public override string Name
        {
			get
			{
				return "Beep";
			}
        }

        public override string Description
        {
			get
			{
				return "Plays a beep sound.";
			}
        }

        public override bool RequestSupported
        {
			get
			{
				return false;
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
                return true;
            }
        }

        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
				return new List<OzApi_ResponseCodes>();
            }
        }

        public override OzApi_CommandCategory Category
        {
			get
			{
				return OzApi_CommandCategory.ThirdPartyCallControl;
			}
        }

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            OzApi_ContextPbx context = contextInput as OzApi_ContextPbx;
            // A non-PBX context, or a PBX context with no call, yields CommandUsedInWrongContext
            // and raises no completion event.
            if (context == null || context.Call == null)
            {
				return new OzApi_CommandResultStandard(OzApi_ResponseCodes.CommandUsedInWrongContext, "This command cannot be used here: " + Name);
            }

            OzLogger.Log(context.User.LogSource, LogLevel.Info, context.ToString() + " - Beep.");
            InitPlayer(context);
			OnCompleted();

			return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
        }

        /// <summary>
        /// The player is connected to the sender, and the sender attached to the call, before
        /// PlayTone, so the tone has a path into the call when it starts. None of the three objects
        /// is kept in a field.
        /// </summary>
        protected void InitPlayer(OzApi_ContextPbx context)
        {
            OzTonePlayer player = new OzTonePlayer();
            PhoneCallAudioSender audioSender = new PhoneCallAudioSender();
            new MediaConnector().Connect(player, audioSender);
            audioSender.AttachToCall(context.Call);
            player.PlayTone();
        }
    }
}
