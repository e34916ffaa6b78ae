/*
 * Implements the list_incomings MCP tool. Description builds the tool metadata on every read,
 * taking its text from the user's config and parsing a fixed output schema. HandleToolCall reads
 * the calling user's incoming queue and returns the messages twice: as numbered text lines and as
 * structured JSON shaped like the output schema, together with a count. The arguments are not
 * used.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki
{
    class OzMcpServerTool_ListIncomings : IOzMcpServerTool
    {
        /// <summary>
        /// Must be set at initialization; it supplies the tool description text.
        /// </summary>
        public required OzConf_C_McpUser Config { get; init; }


        //IMPL/ ListIncomings /////////////////////////////////////////////////

        public OzMcpTool Description =>
            new OzMcpTool()
            {
                Name = "list_incomings",
                Title = "List incoming SMS messages",
                Description = Config.ToolDescListIncomings,
                OutputSchema = JsonDocument.Parse(
                """
                {
                  "type": "object",
                  "properties": {
                    "messages": {
                      "type": "array",
                      "items": {
                        "type": "object",
                        "properties": {
                          "id": {
                            "type": "string",
                            "description": "The unique identifier of the SMS message in the system."
                          },
                          "sender_phone_number": {
                            "type": "string",
                            "description": "The phone number that sent the SMS message."
                          },
                          "recipient_phone_number": {
                            "type": "string",
                            "description": "The phone number that received the SMS message."
                          },
                          "received_time": {
                            "type": "string",
                            "description": "The date and time when the SMS message was received, in ISO 8601 format (for example: 2026-04-13T14:12:00Z)."
                          },
                          "text": {
                            "type": "string",
                            "description": "The text content of the received SMS message."
                          }
                        },
                        "required": [
                          "id",
                          "sender_phone_number",
                          "recipient_phone_number",
                          "received_time",
                          "text"
                        ]
                      }
                    },
                    "count": {
                      "type": "number",
                      "description": "The total number of incoming SMS messages returned."
                    }
                  },
                  "required": [
                    "messages",
                    "count"
                  ]
                }
                """).RootElement,
            };

        /// <summary>
        /// Expression-bodied above, Description creates a new OzMcpTool and parses the schema on
        /// each read, so config edits appear on the next read.
        /// </summary>
        public OzMcpCallToolResult HandleToolCall(IDictionary<string, JsonElement> arguments, OzJsonRpcRequest request)
        {
            // A call without a user context fails with InternalError; the queue read below belongs
            // to that user.
            var user = request.Context?.User ?? throw new OzMcpProtocolException(OzMcpErrorCode.InternalError, "User context is missing.");

            // Uses the user's In queue and queries its entries, with no filter applied here.
            var incomingQueue = user.Msg.Qm.GetQueueByType(OzQType.In);
            var messages = incomingQueue.Select().Query();

            var incomingsStructured = new List<object>();
            var incomingsStringBuilder = new StringBuilder();
            // Numbers the text lines starting at 1.
            int idx = 0;
            foreach (var message in messages)
            {
                var messageId = message.Message.ID;
                var senderPhoneNumber = message.Message.FromAddress;
                var recipientPhoneNumber = message.Message.ToAddress;
                var receivedTime = message.Message.ReceivedDate;
                var text = message.Message.Text;

                // The anonymous object's snake_case property names become the JSON keys, matching
                // the names required by the output schema.
                var incomingStructured = new
                {
                    id = messageId,
                    sender_phone_number = senderPhoneNumber,
                    recipient_phone_number = recipientPhoneNumber,
                    received_time = receivedTime.ToString("O"),
                    text = text,
                };
                incomingsStructured.Add(incomingStructured);

                // Produces lines such as "1. A -> B: hello".
                incomingsStringBuilder.AppendLine($"{++idx}. {message.Message.FromAddress} -> {message.Message.ToAddress}: {message.Message.Text}");
            }

            // With no messages the text is a fixed notice, while the structured content still
            // holds an empty array and a count of 0.
            var isAnyIncoming = messages.Count > 0;
            var incomingsText = isAnyIncoming ? incomingsStringBuilder.ToString() : "No incoming SMS messages found.";

            var incomingsStructuredWrapper = new
            {
                messages = incomingsStructured,
                count = messages.Count,
            };

            var result = new OzMcpCallToolResult()
            {
                Content = [new OzMcpTextContentBlock()
                {
                    Text = incomingsText,
                }],
                StructuredContent = JsonSerializer.SerializeToElement(incomingsStructuredWrapper)
            };
            return result;
        }
    }
}
