namespace Ozeki
{
    /// <summary>
    /// Marks a connection type offered as an SMS application (user side of the gateway).
    /// </summary>
    public interface IOzSMSApplication
    {
    }
}
