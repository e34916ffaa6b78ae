/*
 * A file upload control for the file manager. It adds a status CSS class, uploads under the
 * "/file_manager_upload/" prefix, and registers with and unregisters from the file manager upload
 * filter singleton instead of the base filter.
 */
using Ozeki.Ext.FileManagerLib;

namespace Ozeki
{
    public class OzGPC_FileManager_Uploader : OzGPC_FileUpload
    {
        public OzGPC_FileManager_Uploader()
        {
            Init();
        }

        public OzGPC_FileManager_Uploader(string fileName, string directoryPath) : base(fileName, directoryPath)
        {
            Init();
        }

        private void Init()
        {
            AddClass("FileManagerUploaderStatus");
        }

        protected override string GetUploadPrefix()
        {
            return "/file_manager_upload/";
        }

        protected override void RegisterInRequestFilter()
        {
            OzHttpRequestFilterStatic_FileManagerUpload.Instance.Register(this);
        }

        protected override void UnRegisterFromRequestFilter()
        {
            OzHttpRequestFilterStatic_FileManagerUpload.Instance.UnRegister(this);
        }
    }
}
