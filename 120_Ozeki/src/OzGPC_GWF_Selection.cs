/*
 * Variant of the grid-with-form component whose insert form is a selection form over an
 * OzItemManagerSelection. Selecting and editing rows works as in the base class.
 */
using System;

namespace Ozeki
{
    public class OzGPC_GWF_Selection<T> : OzGPC_GWF<T> where T : OzManagedItem, new()
    {
        public OzGPC_GWF_Selection(OzItemManagerSelection<T> itemManager, OzListItemType orientation = OzListItemType.Horizontal)
            : base(itemManager, orientation)
        {
        }

        public OzGPC_GWF_Selection(OzItemManagerSelection<T> itemManager, OzEntityDescription entityName,
            OzListItemType orientation = OzListItemType.Horizontal)
            : base(itemManager, entityName, orientation)
        {
        }

        public OzGPC_GWF_Selection(OzGPC_Grid<T> grid, OzEntityDescription entityName = null)
            : base(grid, entityName, false)
        {
        }

        public override void CreateNewRecord(OzHttpRequestParams request, T item = default(T), Type type = null, bool flag = false)
        {
            // Ignores item and type. It builds a selection form from ItemManager, links it to the
            // form provider through SubscribeForEvents, and shows it through SetForm.
            OzGPC_SelectionForm<T> gform = new OzGPC_SelectionForm<T>((OzItemManagerSelection<T>) ItemManager);
            this.Form.SubscribeForEvents(gform);
            SetForm(gform, flag);
        }
    }
}
