/*
 * Tracks a long-running operation and calls a timeout action if no progress arrives within a time
 * limit. Started records the state object and the time, then schedules checkTimeout on a
 * background heartbeat with a five-second span. Each download progress update resets the timestamp
 * and raises OnProgressUpdate. Completed and Failed unschedule the check and raise their own
 * events. Started must run first, because it creates the heartbeat entry the others remove.
 */
using System;
using Ozeki;

namespace Ozeki
{
    public class OzProgressMonitorWithTimeout : OzProgressMonitor
    {
        /// <summary>
        /// Holds the last reported percent, so OnFailed can report how far the operation got.
        /// </summary>
        public int CurrentProgress = 0;
        public event EventHandler<OzPorgressArgs> OnProgressUpdate;
        public void CallOnProgressUpdated(int percent)
        {
            CurrentProgress = percent;
            OnProgressUpdate.Raise(this, new OzPorgressArgs(percent));
        }
        public event EventHandler<OzPorgressArgs> OnCompleted;
        public void CallOnCompleted()
        {
            // Completion reports 100 regardless of the last progress value.
            OnCompleted.Raise(this, new OzPorgressArgs(100));
        }
        public event EventHandler<OzPorgressArgs> OnFailed;
        public void CallOnFailed()
        {
            OnFailed.Raise(this, new OzPorgressArgs(CurrentProgress));
        }
        private DateTime _timeStampLastEvent;
        private ActionWithObject _timeoutAction;
        private object _stateObject;
        private OzHeartBeatEntry _hbe;
        private int _timeoutInSeconds;
        public OzProgressMonitorWithTimeout(ActionWithObject timeoutAction, int timeoutInSeconds)
            : base()
        {
            _timeoutAction = timeoutAction;
            _timeoutInSeconds = timeoutInSeconds;
        }
        public override void Started(object stateObject)
        {
            _stateObject = stateObject;
            _timeStampLastEvent = OzDateTime.Now;
            _hbe = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzProgressMonitorWithTimeout/Started", new Action(checkTimeout), TimeSpan.FromSeconds(5), false);
        }
        private void checkTimeout()
        {
            var timeElapsedSeconds = (OzDateTime.Now - _timeStampLastEvent).TotalSeconds;
            // With a 10-second limit and the last event 12 seconds ago, the check goes on to the
            // timeout. At 8 seconds it returns and waits for the next heartbeat.
            if (timeElapsedSeconds < _timeoutInSeconds)
                return;
            // The check unschedules itself before calling the action, so the timeout action is not
            // called again on later heartbeats.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_hbe);
            _timeoutAction(_stateObject);
        }

        public override void ProgressUpdated_Download(int percent, long completedData, long totalData, object stateObject)
        {
            _timeStampLastEvent = OzDateTime.Now;
            CallOnProgressUpdated(percent);
        }
        public override void Completed(object stateObject)
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_hbe);
            CallOnCompleted();
        }
        public override void Failed(object stateObject)
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_hbe);
            CallOnFailed();
        }

    }
}
