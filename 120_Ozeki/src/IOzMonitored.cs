namespace Ozeki
{
    /// <summary>
    /// Marks a connection that is shown on the monitoring pages.
    /// </summary>
    public interface IOzMonitored
    {
    }
}
