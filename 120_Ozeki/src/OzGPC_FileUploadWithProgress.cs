/*
 * Upload control whose onload script calls InitFileUploadWithProgress with the control ID; the
 * parameterless constructor keeps the base defaults of "file" and Resources/Uploads.
 */
namespace Ozeki
{
    public class OzGPC_FileUploadWithProgress : OzGPC_FileUpload
    {

        #region Constructors

        public OzGPC_FileUploadWithProgress()
        {
            Init();
        }

        public OzGPC_FileUploadWithProgress(string fileName, string directoryPath) : base(fileName, directoryPath)
        {
          Init();
        }

        private void Init()
        {
            OnLoad = "InitFileUploadWithProgress('" + ID + "');";
        }


        #endregion
    }
}
