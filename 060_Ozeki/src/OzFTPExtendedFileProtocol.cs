// The file encodings of the text file connections are the legacy configuration's encoding names
// (folder 132), which the Server builds.
global using OzCharSetFileEncoding = CyvaRix.Config.Types.CharSetFileEncoding;

namespace Ozeki
{
    /// <summary>
    /// How the FTP text file connection reaches its server: plain FTP, FTP over SSL/TLS, or SFTP
    /// over SSH.
    /// </summary>
    public enum OzFTPExtendedFileProtocol
    {
        [OzA_NiceTypeName("FTP")]
        FTP,
        [OzA_NiceTypeName("FTPS (FTP over SSL/TLS)")]
        FTPS,
        [OzA_NiceTypeName("SFTP (SSH FTP)")]
        SFTP
    }
}
