/*
 * Enumerates number-type filter choices, each with a display name: none, originator or
 * destination.
 */
namespace Ozeki
{
    public enum OzNumberTypeFilter : byte
    {
        [OzA_NiceTypeName("None")]
        None = 0,
        [OzA_NiceTypeName("Originator")]
        Originator = 1,
        [OzA_NiceTypeName("Destination")]
        Destination = 2,
    }
}
