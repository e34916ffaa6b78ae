/*
 * Wraps one OzLogMessage for CameraLog.Logged handlers; the message is set once at construction.
 */
using System;
namespace Ozeki.Camera
{
    public class CameraLogArgs : EventArgs
    {
        public OzLogMessage Message { get; private set; }

        public CameraLogArgs(OzLogMessage message)
        {
            Message = message;
        }
    }
}
