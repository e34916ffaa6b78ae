namespace Ozeki
{
    /// <summary>
    /// Marks a type of which only one instance may be registered at a time.
    /// </summary>
    public interface IOzSingleInstance
    {
    }
}
