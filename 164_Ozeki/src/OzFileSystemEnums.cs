/*
 * Codes for the kinds of brick file-system request, and the status values a brick reply carries,
 * from 0 for success to 12.
 */
namespace Ozeki
{
    public enum OzLegoFileSystemType : byte
    {
        None = 0x00,
        /// <summary>
        /// Implicit values continue from None, so ReadDirectory through Delete are 1 to 5.
        /// </summary>
        ReadDirectory,
        FileDownLoad,
        FileUpload,
        CreateDir,
        Delete
    }

    internal enum OzLegoReplyStatus : byte
    {
        Success = 0,
        UnknownHandle = 1,
        HandleNotReady = 2,
        CorruptFile = 3,
        NoHandlesAvailable = 4,
        NoPermission = 5,
        IllegalPath = 6,
        FileExists = 7,
        EndOfFile = 8,
        SizeError = 9,
        UnknownError = 10,
        IllegalFilename = 11,
        IllegalConnection = 12
    }
}
