/*
 * Handles a batch delete request. It requires an authenticated user already on the context and
 * reads the ID list from the JSON body. Each deletion is attempted independently, and the response
 * is a 200 with one result item per ID, so a missing message becomes a failed item rather than
 * failing the whole request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;
using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
    /// <summary>
    /// POST /messages:batchDelete — dispatches a batch of message IDs to delete.
    /// </summary>
    public sealed class OzBatchDeleteMessagesEndpoint : IOzHttpApiV2Endpoint
    {
        public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
        {
            ArgumentNullException.ThrowIfNull(context);

            OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
            OzBatchDeleteRequest request = OzHttpApiV2Json.Deserialize<OzBatchDeleteRequest>(context.RawBody);

            // If the ID list is rejected here, the request fails before any message is deleted.
            IReadOnlyList<string> messageIds = OzBatchMessageIdValidator.Require(request.MessageIds);

            var response = new OzBatchDeleteResponse(messageIds
                .Select(messageId => DeleteOne(user, messageId))
                .ToList());

            string json = OzHttpApiV2Json.Serialize(response);
            return new OzHttpApiV2EndpointResult(200, json);
        }

        private static OzBatchDeleteResultItem DeleteOne(OzC user, string messageId)
        {
            if (OzMessageDeleter.TryDelete(user, messageId))
            {
                return new OzBatchDeleteResultItem(messageId, true, null);
            }

            // A false result from the deleter is reported as a not-found error detail for that ID,
            // and the item carries success false.
            OzApiErrorDetail error = OzMessageNotFound.For(messageId).ToApiErrorResponse().Error;
            return new OzBatchDeleteResultItem(messageId, false, error);
        }
    }
}
