/*
 * Empty subclass of OzFrameworkResource that both icon set classes below derive from.
 */
namespace Ozeki
{
    public class OzIconResource : OzFrameworkResource
    {
    }
}
