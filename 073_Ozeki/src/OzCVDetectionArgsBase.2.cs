using Ozeki.Vision;
using System;

namespace Ozeki
{
    /// <summary>
    /// Face detection event argument
    /// </summary>
    public class OzCVDetectionArgsBase : EventArgs
    {
        /// <summary>
        /// Original frame before processing
        /// </summary>
        public OzImage OriginalFrame { get; protected set; }

        /// <summary>
        /// Frame after processing, might be rescaled and also has annotation.
        /// </summary>
        public OzImage DetectedFrame { get; protected set; }

        /// <summary>
        /// Constructs new event argument for face detection
        /// </summary>
        /// <param name="frame">custom frame v *cv::Mat</param>
        public OzCVDetectionArgsBase(OzImage frame, OzImage original)
        {
            // The detected frame is the one ProcessDetected saves and then disposes.
            DetectedFrame = frame;
            OriginalFrame = original;
        }
    }
}
