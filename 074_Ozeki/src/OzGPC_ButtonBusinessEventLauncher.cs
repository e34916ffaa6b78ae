/*
 * Resubmit button that copies a stored business event and hands the copy to the hub on a
 * background job, so the event's procedures run again.
 */
using Ozeki.Core;

namespace Ozeki
{
    public class OzGPC_ButtonBusinessEventLauncher : OzGPC_Button
    {
        private OzBusinessEvent _businessEvent;

        public OzGPC_ButtonBusinessEventLauncher(OzBusinessEvent businessEvent)
        {
            Label = "Resubmit";
            _businessEvent = businessEvent;
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_ButtonBusinessEventLauncher/relaunchEvent", relaunchEvent);
            return OzEventPropagation.Kill;
        }
        
        void relaunchEvent ()
        {
            var relaunchedEvent = _businessEvent.M.Fork() as OzBusinessEvent;
            // The copy gets its own ID and a fresh date, so storing it does not reuse the ID of
            // the original.
            relaunchedEvent.CreateNewID();
            relaunchedEvent.CreateDate = OzDateTime.Now;
            OzBusinessHub.Instance.HandleBusinessEvent(relaunchedEvent);
        }
    }
}
