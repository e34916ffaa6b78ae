using System;
using Ozeki.Vision;

namespace Ozeki
{
	public class OzCVDetectionArgsBase : EventArgs
	{
        // Frame which was processed by the detector
		public OzImage OriginalFrame { get; protected set; }
        // Frame which was detected by the detector
        // If it is set then the detection was successful otherwise not
        public OzImage DetectedFrame { get; protected set; }
        

        /// <summary>
        /// The detected frame comes first and the original second, the reverse of the property
        /// order above.
        /// </summary>
        public OzCVDetectionArgsBase(OzImage frame, OzImage original)
        {
            DetectedFrame = frame;
            OriginalFrame = original;
        }
	}
}
