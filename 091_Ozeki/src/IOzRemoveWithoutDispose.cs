namespace Ozeki
{
    /// <summary>
    /// Remove but not dispose an item.
    /// </summary>
    public interface IOzRemoveWithoutDispose
    {
        /// <summary>
        /// Remove but not dispose an item.
        /// Design to be used for emmeding the object, flattenig the tree etc.
        /// </summary>
        /// <param name="item">An item.</param>
        void RemoveWithoutDispose(object item);
    }
}
