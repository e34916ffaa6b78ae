/*
 * Keeps the latest device orientation reported from a browser page and turns it into chat
 * messages. The page control OzGPC_OrientationSensor_Web sets Orientation and calls SendMessage
 * when a reading has moved far enough, and the Orientation setter makes the details table re-read
 * the three formatted angle strings. An incoming chat message that mentions "orientation" or
 * "gyroscope" is answered with the stored reading, sent back to the connection it came from; every
 * other message goes to the base chat handling. Connecting and disconnecting only report the state
 * change; no device work happens here.
 */
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    /// <summary>
    /// Browser connection that reports the orientation of the device and
    /// answers orientation queries with the last known values.
    /// </summary>
    [OzA_NiceTypeName("Orientation Sensor", ShortName = "Orientation")]
    [OzA_Icon("GyroControllerMPU6050TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Configure your Orientation Sensor connection.")]
    [OzA_Description("The Orientation Sensor connection allows you to be notified of changes \r\n" +
        "        in the orientation of your device from your browser window.\r\n" +
        "        Warning! The connection works only on supported devices and browsers.")]
    [DataContract(Namespace = "Ozeki", Name = "OzC_OrientationSensor_Web")]
    [OzA_Class(Singleton = true)]
    public class OzC_OrientationSensor_Web : OzC_Chat, IBrowserConnection
    {
        /// <summary>
        /// Last reading accepted from the page control. It stays null until the first one arrives,
        /// and until then the angle properties show "Unknown" and In() cannot answer queries.
        /// </summary>
        private OzOrientationData _orientation;

        /// <summary>
        /// Each entry is used as a regular expression and matched anywhere in the message, so "what
        /// is my orientation?" counts as a query.
        /// </summary>
        private static string[] patterns = new string[] { "orientation", "gyroscope" };

        /// <summary>
        /// The configuration class that stores the orientation sensor specific configurations.
        /// </summary>
        public OzConf_OrientationSensor_Web Config
        {
            // Uses as, so this returns null if the base holds a config of some other type.
            get => base.Config as OzConf_OrientationSensor_Web;
            set => base.Config = value;
        }

        /// <inheritdoc/>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_OrientationSensor_Web();
        }

        /// <inheritdoc/>
        public override OzConnectionMode ConnectionMode => OzConnectionMode.Listener;

        /// <summary>
        /// The last orientation reported by the browser.
        /// </summary>
        public OzOrientationData Orientation
        {
            get => _orientation;
            set
            {
                // The change notifications go to the three formatted display properties, not to
                // Orientation, because those are what the details table binds to.
                _orientation = value;
                CallOnPropertyChanged("Azimuth");
                CallOnPropertyChanged("Pitch");
                CallOnPropertyChanged("Roll");
            }
        }

        /// <summary>
        /// Provides the GPC for the UI.
        /// </summary>
        public OzGPC GetGPC()
        {
            return new OzGPC_OrientationSensor_Web(this);
        }

        /// <inheritdoc/>
        protected override void PerformConnect()
        {
            CallOnConnected();
        }

        /// <inheritdoc/>
        protected override void PerformDisconnect()
        {
            CallOnDisconnected();
        }

        /// <summary>
        /// Azimuth of the last orientation.
        /// </summary>
        [OzA_Details_ControlTable(Name = "Azimuth", Label = "Azimuth (z axis)", Section = "Orientation", Type = typeof(OzGPC_Label))]
        public string Azimuth
        {
            get
            {
                if (Orientation != null)
                {
                    // N6 formats with six decimals and the current culture's separators, so under
                    // an English culture 12.5 becomes "12.500000°".
                    return Orientation.Azimuth.ToString("N6") + "°";
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// Pitch of the last orientation.
        /// </summary>
        [OzA_Details_ControlTable(Name = "Pitch", Label = "Pitch (x axis)", Section = "Orientation", Type = typeof(OzGPC_Label))]
        public string Pitch
        {
            get
            {
                if (Orientation != null)
                {
                    return Orientation.Pitch.ToString("N6") + "°";
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// Roll of the last orientation.
        /// </summary>
        [OzA_Details_ControlTable(Name = "Roll", Label = "Roll (y axis)", Section = "Orientation", Type = typeof(OzGPC_Label))]
        public string Roll
        {
            get
            {
                if (Orientation != null)
                {
                    return Orientation.Roll.ToString("N6") + "°";
                }
                return "Unknown";
            }
        }

        /// <inheritdoc/>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // System messages are left to other handlers and never reach the pattern check or the
            // base chat handling.
            if (task.Message.IsSystemMessage())
            {
                return OzProcResult.Ignored;
            }

            string text = task.Message.Text.ToLowerInvariant();

            foreach (string pattern in patterns)
            {
                // The first pattern that matches decides; the remaining patterns are not tried.
                if (Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success)
                {
                    if (Orientation == null)
                    {
                        // With no reading there is nothing to answer, so the query returns Ignored
                        // instead of falling through to base.In.
                        OzLogger.Log(LogSource, LogLevel.Error, "Cannot get device orientation, data is null.");
                        return OzProcResult.Ignored;
                    }

                    string messageText = CreateMessage(Orientation);
                    // The reply goes straight back to whoever asked, not to the To address
                    // configured for the chat connection.
                    Out_ToEngine(task, messageText);
                    return OzProcResult.Processed;
                }
            }

            // Messages that match no pattern get the normal chat connection handling.
            return base.In(task);
        }

        /// <summary>
        /// Sends the orientation data to the user defined by the user id and the session id.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="userID"></param>
        /// <param name="sessionID"></param>
        public void SendMessage(OzOrientationData data, string userID, string sessionID)
        {
            // Used for readings pushed from the page. It goes through the session-tagged overload,
            // while replies to queries use the task-based one.
            string message = CreateMessage(data);
            OzLogger.Log(LogSource, LogLevel.Info, "Orientation: " + message);
            Out_ToEngine(userID, sessionID, message);
        }

        private void Out_ToEngine(string userID, string sessionID, string message)
        {
            OzMessage outmessage = new OzMessage(ID, userID, string.Empty, string.Empty, message);
            outmessage.IsSubmitReportRequested = false;
            outmessage.IsDeliveryReportRequested = false;
            // Carries the browser session ID passed in by the caller along with the message.
            outmessage.Tags.AddTag("HttpSession", sessionID);

            // Through the chat connection's own path, which takes the To address of its Advanced tab.
            base.Out_ToEngine(outmessage);
        }

        private void Out_ToEngine(OzMessageDeliveryTask task, string messageText)
        {
            // The sender's connection ID from the routing result becomes the recipient, so the
            // answer returns to the connection that asked.
            string recipient = task.RoutingResult.FromConnectionID;
            OzMessage outmessage = new OzMessage(ID, recipient, messageText);

            Msg.Out(outmessage);
        }

        private string CreateMessage(OzOrientationData data)
        {
            if (data == null)
            {
                // Null data produces empty message text instead of an exception. In() never
                // reaches this case because it checks Orientation first.
                return string.Empty;
            }

            // Angles are formatted with the current culture. For example, azimuth 10, pitch -3.6
            // and roll 1.9 give "azimuth:10;pitch:-3.6;roll:1.9" under an English culture.
            return $"azimuth:{data.Azimuth};pitch:{data.Pitch};roll:{data.Roll}";
        }
    }
}
