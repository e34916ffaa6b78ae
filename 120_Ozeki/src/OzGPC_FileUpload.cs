/*
 * Upload control with the base upload behavior, the field name "file" and the folder
 * Resources/Uploads by default, and the fileupload-wrapper class.
 */
using System.IO;

namespace Ozeki
{
    public class OzGPC_FileUpload : OzGPC_FileUploadBase
    {

        #region Constructors

        public OzGPC_FileUpload() : this("file", Path.Combine("Resources","Uploads")) { }

        public OzGPC_FileUpload(string name = "file", string dir = "Uploads") : base(name, dir)
        {
            Class = "fileupload-wrapper";
        }


        #endregion
    }
}
