/*
 * Tray icon that turns OzFeatureTrayIcon balloon notifications into status hints. It subscribes to
 * the singleton in its constructor and unsubscribes in Dispose.
 */
namespace Ozeki
{
    public class OzGPC_TrayIconSystemNotification : OzGPC_TrayIcon
    {
        #region Fields

        /// <summary>
        /// Only the most recent text is remembered. Example: texts A, A, B, A show A, B, A; only
        /// the second A is dropped.
        /// </summary>
        private string _lastMessage;

        #endregion

        public OzGPC_TrayIconSystemNotification()
        {
            OzFeatureTrayIcon.Instance.OnBalloonNotification += Instance_OnBalloonNotification;
        }

        #region Event Handlers

        private void Instance_OnBalloonNotification(object sender, OzEventArgs<OzTrayStatusHint> e)
        {
            // Only Text is compared, so a hint with the same text but a different icon or sub text
            // is also suppressed.
            if (_lastMessage == e.Item.Text)
            {
                //do not show the same message twice
                return;
            }

            _lastMessage = e.Item.Text;

            ShowStatusHint(e.Item);
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                // Unsubscribing matters because the singleton's event would otherwise keep
                // referencing this control after disposal.
                OzFeatureTrayIcon.Instance.OnBalloonNotification -= Instance_OnBalloonNotification;

                base.Dispose();
            }
        }

        #endregion
    }
}
