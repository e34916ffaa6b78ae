/*
 * Tray icon control that listens for the tray feature's balloon notifications and shows each one
 * in its status hint popup. It subscribes when built and unsubscribes when disposed.
 */
namespace Ozeki
{
    public class OzGPC_TrayIconSystemNotification : OzGPC_TrayIcon
    {
        private string _lastMessage;

        public OzGPC_TrayIconSystemNotification()
        {
            OzFeatureTrayIcon.Instance.OnBalloonNotification += Instance_OnBalloonNotification;
        }

        private void Instance_OnBalloonNotification(object sender, OzEventArgs<OzTrayStatusHint> e)
        {
            // Only consecutive repeats are dropped: the texts A, A, B, A are shown as A, B, A.
            if (_lastMessage == e.Item.Text)
                return;

            _lastMessage = e.Item.Text;
            ShowStatusHint(e.Item);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                OzFeatureTrayIcon.Instance.OnBalloonNotification -= Instance_OnBalloonNotification;
                base.Dispose();
            }
        }
    }
}
