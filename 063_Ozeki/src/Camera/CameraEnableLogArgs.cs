/*
 * Carries the new Enabled value passed to CameraLog.EnableChanged handlers.
 */
using System;

namespace Ozeki.Camera
{
    public class CameraEnableLogArgs : EventArgs
    {
        public bool Enable { get; private set; }

        public CameraEnableLogArgs(bool enable)
        {
            Enable = enable;
        }
    }
}
