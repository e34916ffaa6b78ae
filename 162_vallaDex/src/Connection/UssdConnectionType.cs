/*
 * Chooses which transport UssdService builds: outbound client or listening server.
 */
namespace vallaDex.Connection
{
    public enum UssdConnectionType
    {
        Client,
        Server
    }
}
