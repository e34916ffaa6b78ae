namespace Ozeki
{
    /// <summary>
    /// This interface provides update notifications.
    /// </summary>
    public interface IOzUpdateNotification
    {
        /// <summary>
        /// On event "Updated".
        /// </summary>
        event EventHandler<OzArgsItemUpdate> OnUpdated;

        /// <summary>
        /// Call on updated.
        /// </summary>
        /// <param name="type">The type of the event.</param>
        /// <returns>True if successful, false otherwise.</returns>
        bool CallOnUpdated(OzUpdateEventType type);
    }
}
