/*
 * Full-width list holding one full-page tab control with a TCP tab and a UDP tab. Each tab shows a
 * grid from OzPortResourceManager.Instance, created once in the constructor. Dispose releases the
 * tab control, then the base list, under the SYNC lock, with a repeat disposed-check inside it.
 */
namespace Ozeki
{
    public class OzGPC_PortResourceList : OzGPC_List
    {
        private OzGPC_TabControl _tabcontrol;
        private OzGPC_TabItem _tcpPorts;
        private OzGPC_TabItem _udpPorts;

        public OzGPC_PortResourceList()
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();
            _tabcontrol = new OzGPC_TabControl();
            _tabcontrol.TabStyle = OzGPC_TabControl.TabControlStyle.Fullpage;
            _tabcontrol.CSS.Box.Width = "100%";
            // Flex 1 lets the tab control take the list's remaining space.
            _tabcontrol.CSS.Box.Flex = "1";
            _tabcontrol.CSSUpdate();
            OzGPC_List tcpIcon = OzGPC_Image.CreateIconWithName("www_icon.svg", "TCP");
            // The grid is built once here, so each tab keeps the same grid control for the panel's
            // lifetime.
            _tabcontrol.AddTab(new OzGPC_TabItem(tcpIcon, OzPortResourceManager.Instance.CreateTCPGrid()));
            OzGPC_List udpIcon = OzGPC_Image.CreateIconWithName("www_icon.svg", "UDP");
            _tabcontrol.AddTab(new OzGPC_TabItem(udpIcon, OzPortResourceManager.Instance.CreateUDPGrid()));

            this.Add(_tabcontrol);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                // Rechecked under the lock, since another thread may have completed disposal after
                // the unlocked check.
                if (IsDisposed)
                    return;

                if (_tabcontrol != null)
                {
                    _tabcontrol.Dispose();
                    _tabcontrol = null;
                }
                if (_tcpPorts != null)
                {
                    _tcpPorts.Dispose();
                    _tcpPorts = null;
                }
                if (_udpPorts != null)
                {
                    _udpPorts.Dispose();
                    _udpPorts = null;
                }

                // Base disposal comes last, after the tab control is released.
                base.Dispose();
            }
        }
    }
}
