using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Ozeki.Vision;

namespace Ozeki
{
    /// <summary>
    /// Detector class perform vision sensing of a chosen type of detection, defined in inherited class.
    /// </summary>
    /// <remarks>Opencv is used for sensing. The sensing delay prevents duplicated detections.</remarks>
    public abstract class OzCVDetectorBase : OzManagedItemWithName
    {
        /// <summary>
        /// Concurrent dictionary to store the time of the last detection for every connection (webcam). Is used to avoid duplicate detections.
        /// </summary>
        protected ConcurrentDictionary<object, int> LastDetected;

        /// <summary>
        /// Image processing handler, include the detector
        /// </summary>
        public ImageProcesserHandlerBase ProcesserHandler { get; protected set; }

        /// <summary>
        /// Detector which perform image processing
        /// </summary>
        public IImageProcesserWrapper Detector { get; private set; }

        /// <summary>
        /// Delay between two detections in seconds
        /// </summary>
        public int Delay { get; set; }

        /// <summary>
        /// Constructs new detector
        /// </summary>
        /// <param name="delay">Delay between detections in seconds</param>
        public OzCVDetectorBase(int delay)
        {
            // The processor handler is created before the detector so the detector can be added to
            // it below.
            Delay = delay;
            CreateProcesserHandler();
            Detector = ConstructDetector();
            // Keyed by the detection source; the value is Environment.TickCount in milliseconds.
            LastDetected = new ConcurrentDictionary<object, int>();
            if (Detector != null && ProcesserHandler != null)
            {
                ProcesserHandler.AddProcesser(Detector);
            }
        }

        /// <summary>
        /// Constructs detector processor
        /// </summary>
        /// <returns>new detector or null if failed</returns>
        protected abstract IImageProcesserWrapper ConstructDetector();
        /// <summary>
        /// Constructs image processing handler
        /// </summary>
        protected virtual void CreateProcesserHandler() { }

        /// <summary>
        /// Returns true when obj has no detection within the last Delay seconds and records the
        /// current tick for it.
        /// </summary>
        protected bool CanRaiseEvent(object obj)
        {
            int currentTick = Environment.TickCount;
            if (LastDetected.Count == 0)
            {
                LastDetected.TryAdd(obj, currentTick);
                return true;
            }
            bool add = false;
            bool update = false;
            foreach (KeyValuePair<object, int> pair in LastDetected)
            {
                // Tick subtraction stays correct across TickCount wraparound. Example: Delay 5 and
                // 3000 ms since the last detection blocks the event and refreshes the tick, so
                // steady detections keep blocking.
                if ((currentTick - pair.Value) < (Delay*1000) && obj.Equals(pair.Key))
                {
                    LastDetected[pair.Key] = currentTick;
                    add = true;
                    break;
                }
                // The delay has passed for this key: the tick is refreshed and the event is
                // allowed.
                if (obj.Equals(pair.Key))
                {
                    LastDetected[pair.Key] = currentTick;
                    update = true;
                    break;
                }
            }
            if (!add)
            {
                if (!update)
                {
                    LastDetected.TryAdd(obj, currentTick);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The detector is removed before the handler is disposed; the handler reference is cleared
        /// so a second call does nothing.
        /// </summary>
        protected override void SafeDispose()
        {
            if (ProcesserHandler != null)
            {
                ProcesserHandler.RemoveProcesser(Detector);
                ProcesserHandler.Dispose();
                ProcesserHandler = null;
            }
            base.SafeDispose();
        }
    }
}
