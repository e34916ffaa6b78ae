namespace Ozeki
{
    /// <summary>
    /// A connection that can both be managed (connect, disconnect, state) and send data.
    /// </summary>
    public interface IOzConnectionManagementWithMessaging : IOzConnectionManagement, IOzMessaging
    {
    }
}
