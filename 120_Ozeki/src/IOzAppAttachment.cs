/*
 * Marks an object as belonging to an OzApp, exposed read-only.
 */
namespace Ozeki
{
    public interface IOzAppAttachment
    {
        OzApp OwnerApp { get; }
    }
}
