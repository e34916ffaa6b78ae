/*
 * Two-pane install page: the left pane is a Connections box and the right pane's main area holds
 * an install list. Both panes come from virtual factory methods called by Init, so a subclass can
 * swap either pane without changing the wiring.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_BlueInstallPage : Page_DoubleBox
    {
        private OzGPC_BlueInstallList _connectionList;

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("BlueInstallPage.css"));
            return list;
        }

        public OzGPC_BlueInstallPage()
        {
            this.Init();
        }

        protected virtual void Init()
        {
            this.Left = this.createLeft_AlreadyInstalled_List();

            this._connectionList = this.createRight_AvailableForInstall_List();
            this.Right.Main.Content = this._connectionList;
        }

        protected virtual OzGPC_BlueBox createLeft_AlreadyInstalled_List()
        {
            return new OzGPC_BlueBox("Connections", "Add", "The list of available connections", "Footer");
        }

        protected virtual OzGPC_BlueInstallList createRight_AvailableForInstall_List()
        {
            return new OzGPC_BlueInstallList();
        }


        /// <summary>
        /// IsDisposed is checked again inside the SYNC lock so that concurrent calls dispose the
        /// list and the base only once.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed) return;

            lock (this.SYNC)
            {
                if (this.IsDisposed) return;

                if (this._connectionList != null)
                {
                    this._connectionList.Dispose();
                    this._connectionList = null;
                }

                base.Dispose();
            }
        }
    }
}
