/*
 * Vertical list with 5px spacing that holds control-table sections in a dictionary keyed by
 * string. Disposal disposes every section in that dictionary, then clears and nulls it before base
 * disposal. The managed item is stored but not read here.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_ControlTable : OzGPC_List
    {
        public Dictionary<string, OzGPC_ControlTableSection> Tables { get; private set; }

        private OzManagedItem _managedItem;

        public OzGPC_ControlTable(OzManagedItem managedItem)
        {
            Orientation = OzListItemType.Vertical;

            ItemDistance = "5px";

            _managedItem = managedItem;

            Tables = new Dictionary<string, OzGPC_ControlTableSection>();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Tables is null after a first disposal, so this guard stops a repeated pass from
                // failing.
                if (Tables != null)
                {
                    foreach(var table in Tables)
                        table.Value.Dispose();

                    Tables.Clear();
                    Tables = null;
                }

                base.Dispose();
            }
        }
    }
}
