namespace Ozeki
{
    /// <summary>
    /// This interface represents a TCP client manager.
    /// </summary>
    public interface IOzTCPClient_Manager
    {
        /// <summary>
        /// Add a P TCP client.
        /// </summary>
        /// <param name="item">The P TCP client to add.</param>
        /// <remarks>Add an item to the manger.</remarks>
        void Add(OzP_TCPClient item);

        /// <summary>
        /// Remove a client from the list.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <param name="DisposeAfterRemove">Should dispose the item after remove.</param>
        /// <remarks>Remove a P TCP client from the list.</remarks>
        /// <returns>Returns true if succesful, false otherwise.</returns>
        bool Remove(OzP_TCPClient item, bool DisposeAfterRemove = true);

        /// <summary>
        /// Check if a specific key exists in the list.
        /// </summary>
        /// <param name="ID">The key ID.</param>
        /// <returns>Returns true of the key is in the list. False otherwise.</returns>
        bool ContainsKey(string ID);
    }
}
