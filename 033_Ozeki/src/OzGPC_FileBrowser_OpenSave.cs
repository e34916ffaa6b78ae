/*
 * Sends file opens in an open/save file browser to the open/save manager that hosts it. Folders
 * and other items keep the base browser behaviour. OzOpenSaveEventArgs pairs an absolute path with
 * the request it came from.
 */
using Ozeki.Ext.FileManagerLib;

namespace Ozeki
{
    public class OzOpenSaveEventArgs : System.EventArgs
    {
        public string AbsolutePath { get; private set; }
        public OzHttpRequestParams Request { get; private set; }

        public OzOpenSaveEventArgs(string filePath, OzHttpRequestParams request)
        {
            AbsolutePath = filePath;
            Request = request;
        }
    }

    public class OzGPC_FileBrowser_OpenSave : OzGPC_FileBrowserWithContextMenu
    {
        /// <summary>
        /// Null when Home is not an OzGPC_FileManager_OpenSave. In that case OpenFile quietly drops
        /// file opens.
        /// </summary>
        private OzGPC_FileManager_OpenSave OpenSave => Home as OzGPC_FileManager_OpenSave;

        public OzGPC_FileBrowser_OpenSave(Page_FileManager_Home home, OzFM root)
            : base(home, root)
        {
        }

        /// <summary>
        /// Uses an OzGPC_FileBrowserWithRecents as the inner browser instead of the type the base
        /// class would create.
        /// </summary>
        protected override OzGPC_FileBrowser CreateFileBrowser(Page_FileManager_Home home, OzFM root)
        {
            return new OzGPC_FileBrowserWithRecents(home, root);
        }

        public override void OpenFile(OzFM fm, OzHttpRequestParams request)
        {
            if (fm == null)
                return;
            // Only OzFM_File items go up to the manager; every other item type goes to the base
            // handler.
            if (!(fm is OzFM_File))
            {
                base.OpenFile(fm, request);
                return;
            }

            if (OpenSave == null)
                return;

            var filePath = fm.AbsolutePath;
            OpenSave.CallOnFileOpenRequested(filePath, request);
        }
    }
}
