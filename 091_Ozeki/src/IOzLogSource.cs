namespace Ozeki
{
    /// <summary>
    /// Intrerface for log source.
    /// </summary>
    public interface IOzLogSource
    {
        /// <summary>
        /// The log source object.
        /// </summary>
        OzLogSource LogSource { get; }
    }
}
