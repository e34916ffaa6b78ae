/*
 * Reports the client device's screen orientation to server code. The control loads
 * DeviceOrientation.js and registers itself through InitOrientationChange on load. When the client
 * sends an OnChange action with an Orientation angle, the angle is mapped to a
 * DeviceOrientationType and passed to OzEventArgsExtension.Raise for OnDeviceOrientationChanged.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class DeviceOrientationEventArgs : EventArgs
    {
        public DeviceOrientationType DeviceOrientation { get; private set; }
        public DeviceOrientationEventArgs(DeviceOrientationType orientation)
        {
            DeviceOrientation = orientation;
        }
    }

    [OzA_Model(typeof(OzGPC_DeviceOrientation_Model), "DeviceOrientation")]
    public class OzGPC_DeviceOrientation : OzGPC
    {
        public event EventHandler<DeviceOrientationEventArgs> OnDeviceOrientationChanged;

        /// <summary>
        /// Returns a fresh list holding only the orientation script, without the base class's head
        /// elements.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>()
            {
                new OzHtmlHead_Script("DeviceOrientation.js")
            };
        }
        public OzGPC_DeviceOrientation() 
        {
            OnLoad = "InitOrientationChange('" + ID + "');";
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.RequestParamList.ContainsKey("ca") && request.RequestParamList["ca"] == "OnChange")
            {
                // Stays Undefined when the angle is not an integer or is not one of the four
                // handled values; 270, for example, gives Undefined. Handlers are raised either
                // way.
                DeviceOrientationType orientation = DeviceOrientationType.Undefined;
                if(int.TryParse(request.RequestParamList["Orientation"], out int orient))
                {
                    switch (orient)
                    {
                        // Angles map as follows: 0 to Portrait_primary, 90 to Landscape_primary,
                        // -90 to Landscape_secondary and 180 to Portrait_secondary.
                        case 0:
                            orientation = DeviceOrientationType.Portrait_primary;
                            break;
                        case -90:
                            orientation = DeviceOrientationType.Landscape_secondary;
                            break;
                        case 180:
                            orientation = DeviceOrientationType.Portrait_secondary;
                            break;
                        case 90:
                            orientation = DeviceOrientationType.Landscape_primary;
                            break;
                    }
                }
                CallOnOrientationChanged(orientation);
            }
        }

        void CallOnOrientationChanged(DeviceOrientationType orientation)
        {
            OzEventArgsExtension.Raise(OnDeviceOrientationChanged, this, new DeviceOrientationEventArgs(orientation), null);
        }
    }
}
