/*
 * Extends the file browser for open/save dialogs. Clicking a file node asks the dialog to open
 * that file's path. For Open dialogs, the first render inserts a recents node for the current user
 * above the other nodes, limited to eight entries.
 */
using System;

namespace Ozeki
{
    public class OzGPC_FileBrowserWithRecents : OzGPC_FileBrowser
    {
        private OzFM_Recents _recents;
        /// <summary>
        /// Null when the home page is not an open/save dialog, and then no recents node is added.
        /// </summary>
        private OzOpenSaveDialogType? _type;

        private OzGPC_FileManager_OpenSave OpenSave { get { return Home as OzGPC_FileManager_OpenSave; } }

        public OzGPC_FileBrowserWithRecents(Page_FileManager_Home home, OzFM root) : base(home, root)
        {
            _type = null;

            var openSave = home as OzGPC_FileManager_OpenSave;
            if (openSave != null)
            {
                _type = openSave.Type;
            }
        }

        protected override void HandleNodeClicked(OzFM fm, OzHttpRequestParams r)
        {
            if (fm == null) return;

            var file = fm as OzFM_File;
            if (file == null)
            {
                base.HandleNodeClicked(fm, r);
                return;
            }

            if (OpenSave == null) return;

            var path = fm.AbsolutePath;
            OpenSave.CallOnFileOpenRequested(path, r);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // Built on first render because the user ID comes from the request session; once
            // _recents is set, later renders skip this block, so the node is added only once.
            if (_recents == null && _type == OzOpenSaveDialogType.Open)
            {
                _recents = OzAppFileManager.Instance.FindOrCreateRecents(r.Session.UserID);
                if (_recents != null)
                {
                    var node = new OzGPC_FileBrowserNode(this, _recents, true);
                    InsertMainNode(node, 0);

                    _recents.FM_Refresh();
                    node.AddSubNodes(limit: 8);
                }
            }


            base.IndexB(r);
        }
    }
}
