/*
 * Browser-side control for the orientation sensor. It loads OrientationSensorWeb.js, starts it
 * through OnLoad and receives the readings the script posts back as client actions. Readings are
 * taken only while the connection is Connected. Each one is kept locally and compared with the
 * sensor's last accepted orientation, and only a move larger than the configured threshold on some
 * axis updates the sensor and sends a chat message. A "NotSupported" action is only logged.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// GPC for the <see cref="OzC_OrientationSensor_Web"/> connection that features a JavaScript with 
    /// navigator.deviceOrientation listeners.
    /// Its <see href="https://programmersought.com/article/55678635542/">implementation</see>.
    /// </summary>
    public class OzGPC_OrientationSensor_Web : OzGPC_ConnectionTrayIcon
    {
        /// <inheritdoc/>
        protected override List<OzHtmlHead> HeadElements()
        {
            var elements = base.HeadElements();
            elements.Add(new OzHtmlHead_Script("OrientationSensorWeb.js"));

            return elements;
        }

        /// <inheritdoc/>
        protected OzC_OrientationSensor_Web Sensor =>
            Connection as OzC_OrientationSensor_Web;

        /// <summary>
        /// Creates an instance of <see cref="OzGPC_OrientationSensor_Web"/>
        /// </summary>
        /// <param name="sensor"></param>
        public OzGPC_OrientationSensor_Web(OzC_OrientationSensor_Web sensor)
            : base(sensor)
        {
            // LogJSEvents is false, so the script receives the string "False" as its second
            // argument.
            OnLoad = $"InitOrientationSensor('{ID}', '{LogJSEvents.ToString()}');";
        }

        /// <inheritdoc/>
        protected override OzGPC CreateIcon()
        {
            var imgIcon = new OzGPC_Image("GyroControllerMPU6050TypeIcon.svg");

            imgIcon.CSS.Box.Width = "29px";
            imgIcon.CSS.Box.Height = "29px";

            imgIcon.CSSUpdate();
            return imgIcon;
        }

        /// <inheritdoc/>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Readings that arrive before the connection is up or after it goes down are dropped.
            if (Sensor == null)
            {
                return;
            }
            if (Sensor.ConnectionState != OzConnectionState.Connected)
            {
                return;
            }

            Dictionary<string, string> paramList = request.RequestParamList;

            // The 'ca' parameter tells us the callback type.
            // Either it's like:
            //   {"ca", "DeviceOrientation"}, {'x'}, {'y'}, {'z'}
            // Callback type is reported via url (not a post data - see OrientationSensorWeb.js).
            // Like http://127.0.0.1:9821/OOHScript/ClientAction?
            // ca=DeviceOrientation&HttpSession=DFFFA5D6-DCE4-442D-85C4-C4FC880FEC86&CH=2594fa34-9db8-4a9f-99b8-1c4db4fd6133&X=0&Y=-3.6&Z=1.9
            // Or it's {"ca", "NotSupported"}.
            if (!paramList.TryGetValue("ca", out string clientAction))
            {
                return;
            }

            string userName = request.Session.UserID; // e.g. '{"3897D4F340BFACC5F3DF65AE2A2D5541", "user123"}'
            string sessionId = request.Session.ID;    // e.g. '{"HttpSession", "DFFFA5D6-DCE4-442D-85C4-C4FC880FEC86"}'

            // An unsupported device only produces a log line. The sensor keeps whatever reading it
            // had before.
            if (clientAction == "NotSupported")
            {
                CaseOfNotSupported(userName);

                return;
            }

            if (clientAction == "DeviceOrientation")
            {
                HandleOrientationData(paramList, userName, sessionId);
            }
        }

        private void CaseOfNotSupported(string userName)
        {
            OzLogger.Log(Sensor.LogSource, LogLevel.Info,
                $"Unable to get device orientation, gyroscope is not supported. User: {userName}");
        }

        private void HandleOrientationData(Dictionary<string, string> paramList, string userID, string sessionID)
        {
            // All three axes must be present; a report missing any one of them is dropped.
            if (!paramList.TryGetValue("x", out string x) ||
                !paramList.TryGetValue("y", out string y) ||
                !paramList.TryGetValue("z", out string z))
            {
                return;
            }

            // z maps to azimuth, x to pitch and y to roll, which matches the axis order of
            // OzOrientationData.ToXYZString.
            double azimuth = CyneTraStrings.ToDoubleInvariant(z);
            double pitch = CyneTraStrings.ToDoubleInvariant(x);
            double roll = CyneTraStrings.ToDoubleInvariant(y);

            var orientation = new OzOrientationData(azimuth, pitch, roll);
            // Stored here even if it is not forwarded. Sensor.Orientation keeps the last forwarded
            // reading, so slow drift adds up against that reading until it crosses the threshold.
            _orientation = orientation;

            if (ShouldRefreshOrientation())
            {
                // The sensor is updated before sending, so queries answered after this see the
                // same values that were just sent.
                Sensor.Orientation = _orientation;
                Sensor.SendMessage(_orientation, userID, sessionID);
            }
        }

        /// <summary>
        /// The first reading always passes because the sensor has none yet. After that, a
        /// difference strictly greater than the threshold on any one axis is enough. With threshold
        /// 5 and a stored azimuth of 10, a new azimuth of 14 or 15 is held back, but 16 is sent.
        /// Angles are subtracted plainly, so 359 against 1 counts as 358.
        /// </summary>
        private bool ShouldRefreshOrientation()
        {
            if (_orientation == null || Sensor == null)
            {
                return false;
            }
            if (Sensor.Orientation == null)
            {
                return true;
            }

            // Taken from the connection's config, where the form allows 0.1 to 180 degrees and the
            // default is 5.
            double diffFromPrevOrientation = Sensor.Config.OrientationThreshold;

            if (Math.Abs(Sensor.Orientation.Azimuth - _orientation.Azimuth) > diffFromPrevOrientation)
            {
                return true;
            }
            if (Math.Abs(Sensor.Orientation.Pitch - _orientation.Pitch) > diffFromPrevOrientation)
            {
                return true;
            }
            if (Math.Abs(Sensor.Orientation.Roll - _orientation.Roll) > diffFromPrevOrientation)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turn on logging for JS event handlers.
        /// </summary>
        private const bool LogJSEvents = false;
        /// <summary>
        /// Most recent reading from the browser, whether or not it passed the threshold.
        /// </summary>
        private OzOrientationData _orientation;
    }
}
