using System;

namespace Ozeki
{
    /// <summary>
    /// A link to a manager, showing its name and the number of its items ("VIP (2)"), kept up to
    /// date; GetUrl gives the address of the manager's page.
    /// </summary>
    public class OzGPC_ItemCountLabel<T> : OzGPC_Hyperlink where T : OzManagedItem, new()
    {
        private OzItemManager<T> _manager;

        public OzGPC_ItemCountLabel(OzItemManager<T> manager)
        {
            _manager = manager;
            if (_manager == null)
                return;
            Init(GetUrl(_manager), new OzGPC_Label(text()), OzTargetPage._self);
            _manager.OnItemCountChanged += manager_OnItemCountChanged;
        }

        protected virtual string GetUrl(OzManagedItem c)
        {
            return c.GetURL();
        }

        private string text()
        {
            return _manager.Name + " (" + _manager.Count + ")";
        }

        private void manager_OnItemCountChanged(object sender, EventArgs e)
        {
            if (IsDisposed || _manager == null)
                return;
            Text = text();
            Refresh();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            if (_manager != null)
                _manager.OnItemCountChanged -= manager_OnItemCountChanged;
            _manager = null;
            base.Dispose();
        }
    }
}
