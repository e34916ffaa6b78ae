/*
 * Chooses when the app starter launches its program: once per incoming message, or once on
 * connect.
 */
namespace Ozeki
{
    public enum OperationModeEnum
    {
        [OzA_NiceTypeName("Start on message")]
        Message,

        [OzA_NiceTypeName("Start on connect")]
        Connect
    }
}
