/*
 * Contract for a locally attached camera, extending ICamera. It exposes the device identity, its
 * capture capabilities, the current and desired frame rates, and a device properties dialog.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Camera
{
    public interface IWebCamera : ICamera
    {
        String Moniker { get; }
        int DeviceID { get; }
        String DeviceName { get; }
        List<Ozeki.Media.VideoCapabilities> Capabilities { get; }
        float CurrentFrameRate { get; }
        int DesiredFrameRate { get; set; }

        void DisplayPropertiesWindow();
    }
}
