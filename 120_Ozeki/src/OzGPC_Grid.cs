/*
 * Abstract grid base that publishes item selection and unselection events; derived grids call the
 * protected helpers, which wrap a grid record's Object in selection arguments before raising
 * either event.
 */
using System;
namespace Ozeki
{
    // OzGPC_Grid
    public abstract class OzGPC_Grid : OzGPC
    {
        // BlueGrid
        public const string BlueGrid = "BlueGrid";

        // ItemSelected event
        public event EventHandler<OzAjaxUpdateArgs_ItemSelected> OnItemSelected;

        // ItemUnSelected event
        public event EventHandler<OzAjaxUpdateArgs_ItemSelected> OnItemUnSelected;

        /// <summary>
        /// The EventArgs parameter is never read; only the record's Object goes into the raised
        /// arguments.
        /// </summary>
        protected void CallOnItemUnSelected(EventArgs e, OzGridRecord record)
        {
            OnItemUnSelected.Raise(this, new OzAjaxUpdateArgs_ItemSelected(record.Object));
        }

        protected void CallOnItemUnSelected(OzAjaxUpdateArgs e, OzGridRecord record)
        {
            // Copies session, request parameters and response from the ajax update into the
            // arguments beside the record's Object.
            OnItemUnSelected.Raise(this, new OzAjaxUpdateArgs_ItemSelected(e.Session, e.RequestParameters, e.Response, record.Object));
        }

        protected void CallOnItemUnSelected(OzAjaxUpdateArgs_ItemSelected args)
        {
            OnItemUnSelected.Raise(this, args);
        }

        protected void CallOnItemSelected(OzAjaxUpdateArgs_ItemSelected args)
        {
            OnItemSelected.Raise(this, args);
        }
    }
}
