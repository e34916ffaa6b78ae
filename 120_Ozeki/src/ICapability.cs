namespace Ozeki
{
    /// <summary>
    /// A capability of an item, looked up by its type through ICapabilityManagement.
    /// </summary>
    public interface ICapability
    {
    }
}
