using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Tray icon place of a browser connection type: shows the control (GetGPC) of each connection
    /// of type T, so the browser script of that control runs on the desktop and feeds the
    /// connection; follows connections being added and deleted.
    /// </summary>
    public class OzGPC_BrowserConnectionContainer<T> : OzGPC_List where T : class, IBrowserConnection
    {
        private readonly Dictionary<T, OzGPC> _controls = new Dictionary<T, OzGPC>();

        public OzGPC_BrowserConnectionContainer()
        {
            ItemDistance = "0";

            foreach (T connection in OzConnectionManager.Instance.OfType<T>())
                addControl(connection);

            OzConnectionManager.Instance.OnItemAdded += Connection_OnItemAdded;
            OzConnectionManager.Instance.OnItemDeleted += Connection_OnItemDeleted;
        }

        private void addControl(T connection)
        {
            lock (_controls)
            {
                if (_controls.ContainsKey(connection)) return;
                OzGPC control = connection.GetGPC();
                _controls.Add(connection, control);
                Add(control);
            }
        }

        private void Connection_OnItemAdded(object sender, OzEventArgs<OzC> e)
        {
            if (!(e.Item is T connection)) return;
            addControl(connection);
            Refresh();
        }

        private void Connection_OnItemDeleted(object sender, OzEventArgs<OzC> e)
        {
            if (!(e.Item is T connection)) return;
            lock (_controls)
            {
                if (!_controls.TryGetValue(connection, out OzGPC control)) return;
                _controls.Remove(connection);
                Remove(control);
            }
            Refresh();
        }

        public override void Dispose()
        {
            OzConnectionManager.Instance.OnItemAdded -= Connection_OnItemAdded;
            OzConnectionManager.Instance.OnItemDeleted -= Connection_OnItemDeleted;
            base.Dispose();
        }
    }
}
