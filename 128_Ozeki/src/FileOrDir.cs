/*
 * Byte enum that tells a file entry (0) from a directory entry (1).
 */
namespace Ozeki
{
    public enum FileOrDir : byte
    {
        File = 0,
        Dir = 1
    }
}
