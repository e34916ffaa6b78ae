namespace Ozeki
{
    /// <summary>
    /// Builds not-found errors for client-assigned message IDs that do not match any locally stored message.
    /// </summary>
    public static class OzMessageNotFound
    {
        /// <summary>
        /// Creates an <see cref="OzHttpApiV2Exception"/> stating that no locally stored message matches the given ID.
        /// </summary>
        /// <param name="messageId">Message ID that was requested.</param>
        /// <returns>A not-found exception with remediation guidance for the caller.</returns>
        public static OzHttpApiV2Exception For(string messageId)
        {
            // The ID is echoed unchanged in both the message and the guidance so the caller can
            // see exactly which value failed, including any whitespace it still carries.
            return OzHttpApiV2Exception.NotFound(
                $"Message with ID '{messageId}' was not found.",
                $"Verify that message ID '{messageId}' exists and was dispatched by the current user.");
        }
    }
}
