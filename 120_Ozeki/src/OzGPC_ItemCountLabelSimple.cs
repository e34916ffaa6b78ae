/*
 * A label with fixed text, optionally followed by a manager's item count, as in "Users (12)". It
 * subscribes to OnItemCountChanged in the constructor and rebuilds the text and calls Refresh on
 * each change. Dispose unsubscribes.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// A label with the number of items of a manager after its text, kept up to date.
    /// </summary>
    public class OzGPC_ItemCountLabelSimple<T> : OzGPC_Label where T : OzManagedItem, new()
    {
        private OzItemManager<T> _manager;
        private readonly bool _showCount;
        private readonly string _label;

        public OzGPC_ItemCountLabelSimple(OzItemManager<T> manager, bool showCount, string label)
        {
            _manager = manager;
            _showCount = showCount;
            _label = label;
            update();
            if (_manager != null)
                _manager.OnItemCountChanged += manager_OnItemCountChanged;
        }

        private void update()
        {
            // When showCount is off or there is no manager, the text is the label alone.
            Text = _showCount && _manager != null ? _label + " (" + _manager.Count + ")" : _label;
        }

        private void manager_OnItemCountChanged(object sender, EventArgs e)
        {
            update();
            Refresh();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            if (_manager != null)
                _manager.OnItemCountChanged -= manager_OnItemCountChanged;
            // Once the manager reference is dropped, any later update shows only the label.
            _manager = null;
            base.Dispose();
        }
    }
}
