using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Vision;
using Ozeki.Common;

namespace Ozeki
{
    /// <summary>
    /// Base for detectors. It builds a processer handler and a detector, attaches one to the other,
    /// and throttles repeated events per object.
    /// </summary>
    public abstract class OzCVDetectorBase : OzManagedItemWithName
    {
        protected ConcurrentDictionary<object, int> LastDetected;
        
        public ImageProcesserHandlerBase ProcesserHandler { get; protected set; }
        public IImageProcesserWrapper Detector { get; private set; }
        public int Delay { get; set; }


        public OzCVDetectorBase(int delay)
        {
            Delay = delay;

            // These virtual calls run before derived constructor bodies, so overrides cannot rely
            // on fields those bodies set.
            CreateProcesserHandler();
            Detector = ConstructDetector();
            LastDetected = new ConcurrentDictionary<object, int>();

            // Attach detector to processer handler
            if (Detector != null && ProcesserHandler != null)
            {
                ProcesserHandler.AddProcesser(Detector);
            }
        }


        // Called during construction, before the detector is created
        protected virtual void CreateProcesserHandler() { }
        // Called during construction to create the detector
        protected abstract IImageProcesserWrapper ConstructDetector();


        /// <summary>
        /// Returns true for a new object or one last seen at least Delay seconds ago, and false
        /// within the delay. Every call stores the current time for obj. With Delay 5: a hit at 0 s
        /// returns true, at 3 s false, at 7 s false, and at 13 s true.
        /// </summary>
        protected bool CanRaiseEvent(object obj)
        {
            // TickCount is in milliseconds, so Delay in seconds is scaled by 1000. The unchecked
            // subtraction still gives the right difference after wrap-around.
            var time = System.Environment.TickCount;
            if (LastDetected.Count == 0)
            {
                LastDetected.TryAdd(obj, time);
                return true;
            }

            bool cannot_raise_event_newest = false;
            bool cannot_raise_event_older = false;
            foreach (var item in LastDetected)
            {
                // It was detected within the delay
                // So update the time
                if (time - item.Value < Delay * 1000 && obj.Equals(item.Key))
                {
                    LastDetected[item.Key] = time;
                    cannot_raise_event_newest = true;
                    break;
                }

                // It was detected before
                // The delay has expired
                // There is no need to add
                // So update the time
                if (obj.Equals(item.Key))
                {
                    LastDetected[item.Key] = time;
                    cannot_raise_event_older = true;
                    break;
                }
            }

            // It was not detected within the delay
            if (!cannot_raise_event_newest)
            {
                // Only unseen objects are added. Known ones were already refreshed inside the
                // loop.
                if (!cannot_raise_event_older)
                {
                    LastDetected.TryAdd(obj, time);
                }

                return true;
            }


            return false;
        }


        protected override void SafeDispose()
        {
            if (this.ProcesserHandler != null)
            {
                // The detector is removed before its handler is disposed.
                this.ProcesserHandler.RemoveProcesser(Detector);
                this.ProcesserHandler.Dispose();
                this.ProcesserHandler = null;
            }

            base.SafeDispose();
        }
    }
}
