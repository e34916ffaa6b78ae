namespace Ozeki
{
    /// <summary>
    /// Hast name.
    /// </summary>
    public interface IOzName
    {
        /// <summary>
        /// The name of the object.
        /// </summary>
        string Name { get; }
    }
}
