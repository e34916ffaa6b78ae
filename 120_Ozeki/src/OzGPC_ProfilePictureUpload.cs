namespace Ozeki
{
    /// <summary>
    /// GPC_FileUpload specialized for profile pictures.
    /// </summary>
    public class OzGPC_ProfilePictureUpload : OzGPC_PictureFileUpload
    {
        /// <summary>
        /// Passing true keeps the file-name text box visible and leaves the upload directory at its
        /// default, because no directories are given.
        /// </summary>
        public OzGPC_ProfilePictureUpload() : base(true) { }

        
    }    
}
