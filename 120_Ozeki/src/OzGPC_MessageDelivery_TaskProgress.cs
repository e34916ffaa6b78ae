/*
 * A progress control that starts at task.Progress and then sets each value the task reports
 * through OnProgressUpdate. Dispose unsubscribes under the SYNC lock, so the task stops calling
 * into a disposed control.
 */
using System;

namespace Ozeki
{
    public class OzGPC_MessageDelivery_TaskProgress : OzGPC_TaskProgress
    {
        private OzMessageDeliveryTask _task;
        public OzGPC_MessageDelivery_TaskProgress(OzMessageDeliveryTask task) : base(task.Progress)
        {
            _task = task;
            task.OnProgressUpdate += Task_OnProgressUpdate;
        }

        private void Task_OnProgressUpdate(object sender, OzEventArgs<int> e)
        {
            SetValue(e.Item);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_task != null)
                {
                    _task.OnProgressUpdate -= Task_OnProgressUpdate;
                }

                base.Dispose();
            }
        }
    }
}
