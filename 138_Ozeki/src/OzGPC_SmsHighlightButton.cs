/*
 * A per-message button that toggles a wall message's highlight and follows that message's
 * visibility on the display. It listens to its own message's visibility event and to the static
 * highlight event shared by all messages, so every live button hears every highlight change. The
 * button whose message changed calls the manager's MasterUpdate; the others reset their label to
 * "Highlight".
 */
using System;

namespace Ozeki
{
    public class OzGPC_SmsHighlightButton : OzGPC_Button
    {
        private OzWallSmsMessage _sms;

        public OzGPC_SmsHighlightButton(OzWallSmsMessage sms) : base("Highlight")
        {
            _sms = sms;

            _sms.OnMessageVisibilityOnGuiChanged += Sms_OnMessageVisibilityOnGuiChanged;

            Label = _sms.IsHighlighted ? "Remove" : "Highlight";

            // Hidden at creation when the message is not yet marked visible on the display.
            if (!_sms.IsVisibleOnGui)
            {
                CSS.Box.Visibility = BoxVisibility.Hidden;
                CSSUpdate();
            }

            OzWallSmsMessage.OnMessageHighlightChanged += Sms_OnMessageHighlightChanged;
        }

        private void Sms_OnMessageVisibilityOnGuiChanged(object sender, EventArgs e)
        {
            if (_sms.IsVisibleOnGui)
            {
                CSS.Box.Visibility = BoxVisibility.Inherit;
            }
            else
            {
                CSS.Box.Visibility = BoxVisibility.Hidden;
            }

            RefreshStyle();
        }

        private void Sms_OnMessageHighlightChanged(object sender, EventArgs e)
        {
            if (!(sender is OzWallSmsMessage))
            {
                return;
            }

            // A different message changed, so this button shows "Highlight"; its own message's
            // IsHighlighted flag is left untouched. Example: A shows "Remove" and B's button is
            // clicked. The event carries B's message, so A's label returns to "Highlight" while
            // B's handler calls MasterUpdate.
            if (_sms != (sender as OzWallSmsMessage))
            {
                Label = "Highlight";
                this.Refresh();
                return;
            }

            OzWallSmsMessageManager.Instance.MasterUpdate(sender as OzWallSmsMessage, false);
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            // The toggle goes by the current label text, not by IsHighlighted, so label and flag
            // stay in step only through SetLabel and the constructor.
            if (Label == "Highlight")
            {
                SetLabel("Remove");
                ChangeSmsHighlight(true);
            }
            else
            {
                SetLabel("Highlight");
                ChangeSmsHighlight(false);
            }

            return base.CallOnClick(e);
        }

        private void SetLabel(string label)
        {
            Label = label;
            this.Refresh();
        }

        private void ChangeSmsHighlight(bool isHighlighted)
        {
            _sms.IsHighlighted = isHighlighted;
            _sms.CallOnMessageHighlightChanged();
        }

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

                if (_sms != null)
                {
                    _sms.OnMessageVisibilityOnGuiChanged -= Sms_OnMessageVisibilityOnGuiChanged;
                }

                // Detaching from the static event matters; otherwise the event keeps the disposed
                // button referenced and keeps calling it.
                OzWallSmsMessage.OnMessageHighlightChanged -= Sms_OnMessageHighlightChanged;

                base.Dispose();
            }
        }
    }
}
