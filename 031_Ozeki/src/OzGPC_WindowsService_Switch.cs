/*
 * Shows a switch that is on while the wrapped service is running. Flipping it tries to start or
 * stop the real service through the shared manager, and it reverts itself when that fails. It also
 * follows status changes raised by the service item until it is disposed.
 */
using System;

namespace Ozeki
{
    public class OzGPC_WindowsService_Switch : OzGPC_SwitchButton
    {
        private DormeTor _service;

        public OzGPC_WindowsService_Switch(DormeTor service)
        {
            _service = service;
            // The subscription made here keeps the switch reachable from the service item until
            // Dispose removes it.
            IsChecked = _service.Status == OzServiceControllerStatus.Running;

            _service.OnServiceStatusChanged += _service_OnServiceStatusChanged;
        }

        private void _service_OnServiceStatusChanged(object sender, EventArgs e)
        {
            // Refreshes only when the switch position actually changes, so repeated notifications
            // with the same status cause no redraw.
            var currentStatus = IsChecked;
            IsChecked = _service.Status == OzServiceControllerStatus.Running;
            if (currentStatus != IsChecked)
            {
                Refresh();
            }
        }

        protected override void CallOnInputValueChange(OzAjaxUpdateArgs e)
        {
            base.CallOnInputValueChange(e);
            if (_service == null)
            {
                return;
            }

            // At this point IsChecked already holds the position the user chose. The start or stop
            // call blocks until the service reaches its target state or the wait times out.
            if (IsChecked)
            {
                if (DormeTorManager.Instance.TryStart(_service)) {
                    _service.Status = OzServiceControllerStatus.Running;
                } else {
                    // On failure the switch returns to its old position, and Refresh makes the
                    // change visible.
                    IsChecked = false;
                    Refresh();
                }

                return;
            }

            if (DormeTorManager.Instance.TryStop(_service)) {
                _service.Status = OzServiceControllerStatus.Stopped;
            } else {
                IsChecked = true;
                Refresh();
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // Repeats the disposed check under the lock so that two concurrent Dispose calls
            // unsubscribe and dispose the base only once.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (_service != null)
                {
                    _service.OnServiceStatusChanged -= _service_OnServiceStatusChanged;
                }
                base.Dispose();
            }
        }
    }
}
