/*
 * A label that shows an item's Name and tracks later renames through the item's OnPropertyChanged
 * event. Dispose removes the handler.
 */
#region


#endregion

namespace Ozeki
{
    public class OzGPC_ItemNameLabel : OzGPC_Label
    {
        private OzManagedItemWithName _item;

        public OzGPC_ItemNameLabel(OzManagedItemWithName item)
        {
            _item = item;
            // Subscribing here lets the item hold a reference to this label until Dispose runs.
            Text = _item.Name;
            _item.OnPropertyChanged += _item_OnPropertyChanged;
        }

        private void _item_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
        {
            // Changes to other properties are ignored, and so are null names; a null name keeps
            // the old text.
            if (e.Property == "Name" && e.Value != null)
            {
                string newName = e.Value.ToString();
                // Refresh runs only on a real change, which avoids redraws for repeated events.
                if (Text != newName)
                {
                    Text = newName;
                    Refresh();
                }
            }
        }

        public override void Dispose()
        {
            // Cheap check without the lock; the repeat check inside the lock makes sure
            // unsubscribing and base disposal happen once when two threads dispose together.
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

                if (_item != null)
                {
                    _item.OnPropertyChanged -= _item_OnPropertyChanged;
                }

                base.Dispose();
            }
        }
    }
}
