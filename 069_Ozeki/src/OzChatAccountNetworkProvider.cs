/*
 * Declares an empty public class with no fields, methods or behaviour.
 */
namespace Ozeki
{
    public class OzChatAccountNetworkProvider
    {
    }
}
