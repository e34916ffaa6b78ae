/*
 * Contract for turning a file or a text into a hash string.
 */
namespace Ozeki.Hash;

public interface IOzHash {

    public string FileHash(string fileName);

    public string StringHash(string text);

}
