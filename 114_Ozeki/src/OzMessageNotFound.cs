using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
    //
    // ##########################################################
    // OzMessageNotFound
    // ##########################################################
    //
    /// <summary>Builds a <see cref="OzHttpApiV2Exception"/> for an unknown message ID.</summary>
    public static class OzMessageNotFound
    {
        /// <summary>Builds an API exception for an unknown message ID.</summary>
        public static OzHttpApiV2Exception For(string messageId)
        {
            // The ID is placed verbatim in both the error text and the hint.
            return OzHttpApiV2Exception.NotFound(
                $"Message with ID '{messageId}' was not found.",
                $"Verify that message ID '{messageId}' exists and was dispatched by the current user.");
        }
    }
}
