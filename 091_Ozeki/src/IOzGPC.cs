/*
 * Requires one method that returns an OzGPC instance.
 */
namespace Ozeki
{
    public interface IOzGPC
    {
        OzGPC GPC();
    }
}
