/*
 * Exposes device orientation read in a browser as a send-receive chat connection. The browser
 * control OzGPC_BrowserVR stores each forwarded reading in Orientation and calls SendMessage,
 * which turns the reading into text with CreateMessage and passes it to the engine tagged with the
 * user's HTTP session. Inbound chat messages that mention orientation or gyroscope are answered
 * with the latest stored reading, sent back to the connection they came from. Other messages go to
 * the base chat handling. Azimuth, Pitch and Roll format the reading for the details table and are
 * refreshed by change notifications from the Orientation setter.
 */
using System.Text.RegularExpressions;

namespace Ozeki
{
    [OzA_NiceTypeName("Orientation Sensor", ShortName="Orientation")]
    [OzA_Icon("GyroControllerMPU6050TypeIcon.svg")]
    [OzA_FormHeader(
        DescriptionLabel = "Configure your Orientation Sensor connection.")]
    [OzA_Description(@"The Orientation Sensor connection allows you to be notified of changes 
        in the orientation of your device from your browser window.
        This connection reuires a device with a gyroscope. For example you can use it by opening the GUI on a smartphone.")]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki")]
    [OzA_Class(Singleton = true)]
    public class OzC_BrowserVR : OzC_Chat, IBrowserConnection
    {
        /// <summary>
        /// Last reading taken from the browser; null until the first one is stored, and while null
        /// the labels show "Unknown" and In ignores orientation queries.
        /// </summary>
        OzOrientationData _orientation;
        /// <summary>
        /// Each entry is used as a regex pattern against the message text, so a match anywhere
        /// counts, e.g. "show my orientation please" matches "orientation".
        /// </summary>
        private static string[] patterns = new string[] { "orientation", "gyroscope" };

        public OzConf_OrientationSensor_Web Config
        {
            // The `as` cast yields null if the base config is of another type.
            get { return base.Config as OzConf_OrientationSensor_Web; }
            set { base.Config = value; }
        }

        protected override void CreateDefaultConfig()
        {
            this.Config = new OzConf_OrientationSensor_Web();
        }

        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.SendReceive; }
        }

        /// <summary>
        /// The setter raises change events for the three formatted label properties rather than for
        /// Orientation itself, so the details table redraws those labels.
        /// </summary>
        public OzOrientationData Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                _orientation = value;
                CallOnPropertyChanged("Azimuth");
                CallOnPropertyChanged("Pitch");
                CallOnPropertyChanged("Roll");
            }
        }

        public OzGPC GetGPC()
        {
            return new OzGPC_BrowserVR(this);
        }

        protected override void PerformConnect()
        {
            CallOnConnected();
        }

        protected override void PerformDisconnect()
        {
            CallOnDisconnected();
        }

        [OzA_Details_ControlTable(Name = "Azimuth", Label = "Azimuth (z axis)", Section = "Orientation", Type = typeof(OzGPC_Label))]
        public string Azimuth
        {
            get
            {
                if (Orientation != null)
                {
                    // "N6" gives six decimals in the current culture, e.g. 12.5 becomes
                    // "12.500000°".
                    return Orientation.Azimuth.ToString("N6") + "°";
                }
                return "Unknown";
            }
        }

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

        /// <summary>
        /// System messages are ignored before any text check.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage())
            {
                return OzProcResult.Ignored;
            }

            string messageText = task.Message.Text.ToLowerInvariant();

            foreach (string pattern in patterns)
            {
                // Matching is case-insensitive; the first pattern that matches ends the loop, and
                // text matching neither pattern falls through to base.In.
                if (Regex.Match(messageText, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success)
                {
                    // A query before any reading has arrived is logged as an error and reported as
                    // Ignored instead of being answered with empty text.
                    if (Orientation == null)
                    {
                        OzLogger.Log(LogSource, LogLevel.Error, "Cannot get device orientation, data is null.");
                        return OzProcResult.Ignored;
                    }
                    string message = CreateMessage(Orientation);
                    // The reply carries the stored reading, not a fresh one from the browser.
                    SendResponseMessage(task, message);
                    return OzProcResult.Success;
                }
            }
            return base.In(task);
        }

        /// <summary>
        /// Called by the browser control with the user and HTTP session of the page that reported
        /// the reading, so the message is addressed to that user and tied to that session.
        /// </summary>
        public void SendMessage(OzOrientationData data, string userID, string sessionID)
        {
            string content = CreateMessage(data);
            OzMessage message = new OzMessage(ID, userID, string.Empty, string.Empty, content);
            message.IsSubmitReportRequested = false;
            message.IsDeliveryReportRequested = false;
            // The HttpSession tag carries the browser session ID along with the message.
            message.Tags.AddTag("HttpSession", sessionID);

            OzLogger.Log(LogSource, LogLevel.Info, "Position: " + content.ToString());

            // Through the chat connection's own path, which takes the To address of its Advanced tab.
            Out_ToEngine(message);
            Msg.Qm.Out.ClearOutbox();
        }

        private void SendResponseMessage(OzMessageDeliveryTask task, string messageText)
        {
            // The response goes to the connection the query was routed from.
            string to = task.RoutingResult.FromConnectionID;
            OzMessage response = new OzMessage(ID, to, messageText);
            Msg.Out(response);
        }

        /// <summary>
        /// A null reading yields an empty string instead of an exception.
        /// </summary>
        private string CreateMessage(OzOrientationData data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            return data.ToXYZString();
        }

        /// <summary>
        /// Adds no tabs of its own; the tab list is exactly the base one.
        /// </summary>
        public override System.Collections.Generic.List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return base.GetTabs(r);
        }
    }
}
