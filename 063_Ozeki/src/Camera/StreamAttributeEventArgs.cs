/*
 * Carries a stream's name, video resolution and frame rate to event subscribers such as
 * IPCamera.StreamAttributesReady; all three are fixed at construction.
 */
using System;

namespace Ozeki.Camera
{
    public class StreamAttributeEventArgs : EventArgs
    {
        public StreamAttributeEventArgs(string streamName, OzResolution resolution, int frameRate)
        {
            StreamName = streamName;
            VideoResolution = resolution;
            FrameRate = frameRate;
        }

        public string StreamName { get; private set; }
        public OzResolution VideoResolution { get; private set; }
        public int FrameRate { get; private set; }
    }
}
