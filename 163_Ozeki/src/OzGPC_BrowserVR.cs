/*
 * Builds the browser-side tray control of the orientation sensor. OzGPC_BrowserVR adds a hidden
 * iframe whose onload script is given both element IDs; the browser then posts client actions
 * back, either "NotSupported" or "DeviceOrientation" with x, y and z. Each reading becomes the
 * control's latest value, and it is pushed to the connection only when it is the first one or any
 * axis moved by more than the configured threshold. The connection then stores it and sends it to
 * the engine for the reporting user and session.
 */
using System;

namespace Ozeki
{
    public class OzGPC_BrowserVR_IFrame : OzGPC_IFrame
    {
        protected override System.Collections.Generic.List<OzHtmlHead> HeadElements()
        {
            var headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_Script("OzBrowser-VR-IFrame.js"));
            return headElements;
        }

        /// <summary>
        /// The frame loads about:blank; its job is the OzBrowser-VR-IFrame.js onload call, which
        /// receives this frame's ID and the parent control's ID.
        /// </summary>
        public OzGPC_BrowserVR_IFrame(string parentID)
            : base("about:blank")
        {
            // Zero size and display none keep the frame invisible in the tray.
            this.CSS.Box.Height = "0";
            this.CSS.Box.Width = "0";
            this.CSS.Box.Display = BoxDisplay.None;
            this.CSSUpdate();
            OnLoad = "OzBrowserVrIFrameOnload('" + ID + "', '" + parentID + "')";
        }
    }

    public class OzGPC_BrowserVR : OzGPC_ConnectionTrayIcon
    {
        /// <summary>
        /// Latest reading received from the browser; it can differ from Sensor.Orientation, which
        /// holds only readings that passed the threshold.
        /// </summary>
        private OzOrientationData _orientation;

        protected OzC_BrowserVR Sensor
        {
            get { return Connection as OzC_BrowserVR; }
        }

        public OzGPC_BrowserVR(OzC_BrowserVR sensor)
            : base(sensor)
        {
            Connection = sensor;
            // The frame gets this control's ID so its script can address client actions to this
            // control.
            OzGPC_BrowserVR_IFrame frame = new OzGPC_BrowserVR_IFrame(ID);
            Add(frame);
        }

        protected override OzGPC CreateIcon()
        {
            OzGPC spanImage = new OzGPC_Image("GyroControllerMPU6050TypeIcon.svg");
            spanImage.CSS.Box.Width = "29px";
            spanImage.CSS.Box.Height = "29px";
            spanImage.CSSUpdate();
            return spanImage;
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Actions are dropped when the control is not bound to an OzC_BrowserVR or the
            // connection is not connected.
            if (Sensor == null)
            {
                return;
            }

            if (Sensor.ConnectionState != OzCS.Connected)
            {
                return;
            }

            var REQUEST_PARAM_LIST = request.RequestParamList;

            string clientAction;
            // Requests without a "ca" action, or with an action other than the two handled, are
            // ignored.
            if (!REQUEST_PARAM_LIST.TryGetValue("ca", out clientAction))
            {
                return;
            }

            string userName = request.Session.UserID;
            string sessionID = request.Session.ID;

            if (clientAction == "NotSupported")
            {
                CaseOfNotSupported(userName);
                return;
            }
            if (clientAction == "DeviceOrientation")
            {
                HandleOrientationData(REQUEST_PARAM_LIST, userName, sessionID);
                return;
            }

            return;

        }

        private void CaseOfNotSupported(string userName)
        {
            OzLogger.Log(this.Sensor.LogSource, LogLevel.Info, "Unable to get device orientation, gyroscope is not supported. User: " + userName);
        }

        private void HandleOrientationData(System.Collections.Generic.Dictionary<string, string> paramList, string userID, string sessionID)
        {
            string xStr;
            string yStr;
            string zStr;

            // A reading missing any of x, y or z is dropped whole.
            if (!paramList.TryGetValue("x", out xStr))
            {
                return;
            }
            if (!paramList.TryGetValue("y", out yStr))
            {
                return;
            }
            if (!paramList.TryGetValue("z", out zStr))
            {
                return;
            }

            // Values are parsed in the invariant culture, so the browser's decimal point is read
            // the same whatever the server culture.
            double z = CyneTraStrings.ToDoubleInvariant(zStr);
            double x = CyneTraStrings.ToDoubleInvariant(xStr);
            double y = CyneTraStrings.ToDoubleInvariant(yStr);

            OzOrientationData data = new OzOrientationData(z, x, y);
            // Stored before the check so ShouldRefreshOrientation compares this new reading with
            // the connection's last accepted one.
            _orientation = data;

            if (ShouldRefreshOrientation())
            {
                Sensor.Orientation = _orientation;
                Sensor.SendMessage(_orientation, userID, sessionID);
            }
        }

        /// <summary>
        /// Compares against the last forwarded reading, not the last received one, so small steps
        /// add up: with threshold 2 and a stored azimuth of 10, readings 11 and 11.9 are not
        /// forwarded, but 12.5 is, since 2.5 &gt; 2. A difference exactly equal to the threshold
        /// does not count.
        /// </summary>
        private bool ShouldRefreshOrientation()
        {
            if (_orientation == null || Sensor == null)
            {
                return false;
            }

            // The first reading is always forwarded.
            if (Sensor.Orientation == null)
            {
                return true;
            }

            double threshold = Sensor.Config.OrientationThreshold;

            //Z
            if (Math.Abs(Sensor.Orientation.Azimuth - _orientation.Azimuth) > threshold)
            {
                return true;
            }
            //X
            if (Math.Abs(Sensor.Orientation.Pitch - _orientation.Pitch) > threshold)
            {
                return true;
            }
            //Y
            if (Math.Abs(Sensor.Orientation.Roll - _orientation.Roll) > threshold)
            {
                return true;
            }

            return false;
        }
    }
}
