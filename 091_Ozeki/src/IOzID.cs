namespace Ozeki
{
    /// <summary>
    /// Has ID
    /// </summary>
    public interface IOzID
    {
        /// <summary>
        /// Get ID.
        /// </summary>
        string ID { get; }
    }
}
