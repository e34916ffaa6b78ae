/*
 * Shows green while the watched network user object has at least one connected client, and red
 * otherwise. The LED subscribes to that object's connect and disconnect events and recomputes its
 * colour from the live count on each event. Colour changes and Dispose both take SYNC, so a late
 * event cannot repaint a control while it is being disposed.
 */
namespace Ozeki
{
    public class OzGPC_ClientConnectionStatusIndicationLed : OzGPC_Led
    {
        private OzC_NetworkUserBase C;

        public OzGPC_ClientConnectionStatusIndicationLed(OzC_NetworkUserBase c)
        {
            this.C = c;

            // SubscribeEvents also stores c as C and removes any earlier handlers before adding
            // its own.
            this.SubscribeEvents(C);

            if (c.ConnectedClientCount() > 0)
            {
                // Passing false skips Refresh during construction. The event handlers go through
                // the overload that passes true and repaint.
                this.ChangeColor(OzColor.Green, false);
            }
            else
            {
                this.ChangeColor(OzColor.Red, false);
            }
        }

        public void SubscribeEvents(OzC_NetworkUserBase c)
        {
            // Detaching from the old source first means swapping sources leaves no handlers behind
            // that would keep driving this LED.
            this.UnsubscribeEvents();

            this.C = c;

            this.C.OnClientConnected += this.ConnectionManagement_OnClientConnected;
            this.C.OnClientDisconnected += this.ConnectionManagement_OnClientDisconnected;
        }

        private void ConnectionManagement_OnClientDisconnected(object sender, OzEventArgs<OzP> e)
        {
            this.SetConnectionStateInfo();
        }

        private void ConnectionManagement_OnClientConnected(object sender, OzEventArgs<OzP> e)
        {
            this.SetConnectionStateInfo();
        }

        private void SetConnectionStateInfo()
        {
            // Reading the count, instead of flipping colour per event, keeps the colour right even
            // if events come in an unexpected order.
            if (this.C.ConnectedClientCount() > 0)
            {
                this.ChangeColor(OzColor.Green);
            }
            else
            {
                this.ChangeColor(OzColor.Red);
            }
        }

        private void ChangeColor(OzColor color)
        {
            this.ChangeColor(color, true);
        }

        private void ChangeColor(OzColor color, bool flag)
        {
            // The first test is a cheap exit. The second, under SYNC, catches a Dispose that
            // finished on another thread between the two checks.
            if (this.IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                // This clears any explicit border colour, such as one set by ChangeColorAndBorder,
                // before the fill colour is set.
                this.CSS.Border.RemoveCSS(BorderPropertiesEnum.Color);
                this.Color = color;
                if (flag) this.Refresh();
            }
        }

        private void ChangeColorAndBorder(OzColor color, OzColor border, bool flag)
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.CSS.Border.Color = border;
            this.Color = color;
            if (flag) this.Refresh();
        }
  
        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                // Handlers are removed before base disposal, so later client events no longer call
                // into this control.
                this.UnsubscribeEvents();

                base.Dispose();
            }
        }

        private void UnsubscribeEvents()
        {
            // In C#, removing a handler that was never added does nothing. That makes the
            // constructor's first call through SubscribeEvents harmless.
            if (this.C is null)
            {
                return;
            }

            this.C.OnClientConnected -= this.ConnectionManagement_OnClientConnected;
            this.C.OnClientDisconnected -= this.ConnectionManagement_OnClientDisconnected;
        }
    }
}
