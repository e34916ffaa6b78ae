/*
 * A file grid for an open/save dialog that allows only single selection. Opening a file reports
 * its absolute path to the owning open/save manager as an open request or a save request,
 * depending on the manager's Type.
 */
namespace Ozeki
{
    using Ozeki.Ext.FileManagerLib;

    public class OzGPC_FileGrid_OpenSave : OzGPC_FileGrid
    {
        private OzGPC_FileManager_OpenSave OpenSave => Home as OzGPC_FileManager_OpenSave;

        public OzGPC_FileGrid_OpenSave(OzGPC_FileManager_OpenSave home, OzFM source)
            : base(home, source)
        {
            IsMultiSelect = false;
        }

        public override void OpenFile(OzFM fm, OzHttpRequestParams request)
        {
            if (fm == null)
                return;
            // Non-file items such as folders are handled by the base grid.
            if (!(fm is OzFM_File))
            {
                base.OpenFile(fm, request);
                return;
            }

            if (OpenSave == null)
                return;

            var filePath = fm.AbsolutePath;
            // A Type other than Open or Save does nothing.
            switch (OpenSave.Type)
            {
                case OzOpenSaveDialogType.Open:
                    OpenSave.CallOnFileOpenRequested(filePath, request);
                    break;
                case OzOpenSaveDialogType.Save:
                    OpenSave.CallOnFileSaveRequested(filePath, request);
                    break;
            }
        }
    }
}
