/*
 * Speaks text in users' browsers as an outbound-only connection. In passes non-empty message text
 * to Speak, which strips line breaks and quotes and then raises OnSpeechStart with the configured
 * voice and speed and the message's target connection and address. Browser-side controls such as
 * OzGPC_TextToSpeech_Web subscribe to that event and run the speech. When a browser reports that
 * speech finished, CallOnSpeechEnded raises OnSpeechEnded, logs the time and sends a "Complete"
 * message back to the reporting user. The whole round trip depends on a browser control being
 * subscribed, because this class only raises events and sends messages.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Text to Speech", ShortName = "Browser")]
    [OzA_Icon("OzText2SpeechWeb.svg")]
    [OzA_FormHeader(
        DescriptionLabel = "Please specify a name and configure your Web Text to Speech connection.")]
    [OzA_Description("Using this Text to Speech connection allows you to read out text in your browser window.")]
    [OzA_Help("[wait 500] will wait for 500 milliseconds before reading the next line.")]
    [DataContract(Name = "OzTextToSpeech_Web", Namespace = "Ozeki")]
    [OzA_Class(Singleton = true)]
    public class OzC_TextToSpeech_Web : OzC_TextToSpeech, IBrowserConnection, IOzTestFormProvider, IOzChat, IOzChatFriendListMember
    {
        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.Out; }
        }

        public OzGPC GetGPC()
        {
            return new OzGPC_TextToSpeech_Web(this);
        }

        public OzConf_TextToSpeech_Web Config
        {
            get { return base.Config as OzConf_TextToSpeech_Web; }
            set { base.Config = value; }
        }

        protected override void CreateDefaultConfig()
        {
            this.Config = new OzConf_TextToSpeech_Web();
        }

        protected override void PerformConnect()
        {
            CallOnConnected();
        }

        protected override void PerformDisconnect()
        {
            CallOnDisconnected();
        }

        public event EventHandler<OzSpeechEndedArgs> OnSpeechEnded;
        public event EventHandler<OzSpeechStartedArgs> OnSpeechStart;

        /// <summary>
        /// from is the reporting user's ID and sessionID that user's HTTP session; elapsed is in
        /// milliseconds and rounded only for the log, e.g. 1534.6 is logged as 1535.
        /// </summary>
        public void CallOnSpeechEnded(string text, double elapsed, string from = "", string sessionID="")
        {
            OnSpeechEnded.Raise(this, new OzSpeechEndedArgs(text, elapsed, from));
            OzLogger.Log(LogSource, LogLevel.Info, "Speech ended - Text: '" + text + "' in " + Math.Round(elapsed).ToString() + " milliseconds.");
            SendCompleted(from, sessionID);
        }

        public void CallOnSpeechStart(OzSpeechStartedArgs args)
        {
            OnSpeechStart.Raise(this, args);
            OzLogger.Log(LogSource, LogLevel.Info, "Speech started - Text: '" + args.Text + "' with voice: " + (args.Voice == null ? "Default" : args.Voice.VoiceName));
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzMessage message = task.Message;

            if (message.IsSystemMessage())
            {
                return OzProcResult.Ignored;
            }

            string text = message.Text;

            // Null or empty text is not spoken and goes to base.In instead.
            if (!string.IsNullOrEmpty(text))
            {
                // The message's ToConnection and ToAddress become the speech targets; browser
                // controls use them to decide which user and which session or tab speaks.
                Speak(text, message.ToConnection, message.ToAddress);
                return OzProcResult.Success;
            }

            return base.In(task);
        }

        public void Speak(string text, string toConnection = null, string toAddress = null)
        {
            text = UnescapeMessageText(text);

            // An empty target connection is logged as speech for all users, matching how browser
            // controls treat it.
            if (!string.IsNullOrEmpty(toConnection))
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Starting speech for user: " + toConnection + " - Text: '" + text + "'.");
            }
            else
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Starting speech for all users - Text: '" + text + "'.");
            }
            OzSpeechStartedArgs args = new OzSpeechStartedArgs();
            args.Voice = Config.Voice;
            // The configured speed enum is converted to a numeric rate for the browser, overriding
            // the default of 1 in OzSpeechStartedArgs.
            args.Speed = OzWebSpeechSpeed.ConvertEnumToRateDouble(Config.Speed);
            args.ToConnection = toConnection;
            args.ToAddress = toAddress;
            args.Text = text;

            CallOnSpeechStart(args);
        }

        /// <summary>
        /// Line breaks become spaces and both quote characters are removed, e.g. "It's\r\nfine"
        /// becomes "Its fine", so the text fits on one line without quotes.
        /// </summary>
        private string UnescapeMessageText(string text)
        {
            text = text.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("\"", "").Replace("'", "");
            return text;
        }

        private void SendCompleted(string userID, string sessionID)
        {
            // Delivery and submit reports are turned off for this notice.
            OzMessage message = new OzMessage(ID, userID, null, null, "Complete")
            {
                IsDeliveryReportRequested = false,
                IsSubmitReportRequested = false
            };

            // The session tag is added only when the browser reported a session, so a call with
            // the default empty sessionID sends an untagged message.
            if (!string.IsNullOrEmpty(sessionID))
            {
                message.Tags.AddTag("HttpSession", sessionID);
            }
            
            Msg.Out(message);
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_TextToSpeech_Web_TestPage(this);
        }
    }
}
