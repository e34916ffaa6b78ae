/*
 * Get or Post request method choice, stored as a byte.
 */
namespace Ozeki;

public enum MethodType : byte
{
    [OzA_NiceTypeName("Get")]
    Get = 0,
    [OzA_NiceTypeName("Post")]
    Post
}
