namespace Ozeki
{
    /// <summary>
    /// This intarface represents an arbitrary object with a value.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public interface IValue<T>
    {
        /// <summary>
        /// The value.
        /// </summary>
        T Value { get; set; }
    }
}
