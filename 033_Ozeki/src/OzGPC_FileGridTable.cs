/*
 * Grid table for the file manager view. It adds the FileManagerHome.js script to the page head and
 * tags itself with the FileManagerGridTable class. Selected-row formatting is switched off.
 */
using System.Collections.Generic;

namespace Ozeki{

    public class OzGPC_FileGridTable : OzGPC_GridTable{

        protected override List<OzHtmlHead> HeadElements() {
            var docItems = base.HeadElements();
            docItems.Add(new OzHtmlHead_Script("FileManagerHome.js"));
            return docItems;
        }

        /// <summary>
        /// AddClass runs at construction, so the class is on the table before any render.
        /// </summary>
        public OzGPC_FileGridTable() {
            AddClass("FileManagerGridTable");
       }

        public override void FormatSelectedRow(OzGPC_GridTableRow row) {
        }

        public override void UnformatSelectedRow() {
        }

        /// <summary>
        /// Call only once the home page has its ID. The onload script passes this table's ID, the
        /// home's ID and the draggable and droppable row classes.
        /// </summary>
        public void SetOnload(Page_FileManager_Home home) {
            OnLoad = "InitFileDragAndDrop('" + ID + "', '" + home.ID + "', 'OzFileRowDraggable', 'OzFileRowDroppable');";
        }
    }
}
