/*
 * Implements the send_sms MCP tool. Description builds the tool metadata on every read and splices
 * the configured parameter descriptions into the input schema template. HandleToolCall checks that
 * both arguments exist, builds an SMS text message and passes it to the calling user's outgoing
 * messaging. It then reports acceptance in text and structured form.
 */
using System.Text.Json;
using System.Text.Json.Schema;
using System.Text.Json.Serialization;

namespace Ozeki
{
    class OzMcpServerTool_SendSms : IOzMcpServerTool
    {
        /// <summary>
        /// Supplies the tool description and both parameter descriptions. JsonEncodedText.Encode
        /// escapes quotes and control characters so each text fits inside a JSON string literal,
        /// and a null value becomes empty.
        /// </summary>
        public required OzConf_C_McpUser Config { get; init; }

        //IMPL/ OzMcpTool /////////////////////////////////////////////////////

        public OzMcpTool Description =>
            new OzMcpTool()
            {
                Name = "send_sms",
                Title = "Send SMS",
                Description = Config.ToolDescSendSms,
                InputSchema = JsonDocument.Parse(
                """
                {
                  "type": "object",
                  "properties": {
                    "to_phone_number": {
                      "type": "string",
                      "description": "TO_PHONE_NUMBER_DESCRIPTION"
                    },
                    "sms_text": {
                      "type": "string",
                      "description": "SMS_TEXT_DESCRIPTION"
                    }
                  },
                  "required": [
                    "to_phone_number",
                    "sms_text"
                  ]
                }
                """.Replace("TO_PHONE_NUMBER_DESCRIPTION", JsonEncodedText.Encode(Config.ToolParamDescSendSmsToPhoneNumber ?? string.Empty).ToString())
                   .Replace("SMS_TEXT_DESCRIPTION", JsonEncodedText.Encode(Config.ToolParamDescSendSmsSmsText ?? string.Empty).ToString())
                   ).RootElement,
                OutputSchema = JsonDocument.Parse(
                """
                {
                  "type": "object",
                  "properties": {
                    "status_code": {
                      "type": "integer",
                      "description": "Status code returned by the SMS provider."
                    },
                    "status_message": {
                      "type": "string",
                      "description": "Human-readable status message from the SMS provider."
                    },
                    "message_id": {
                      "type": "string",
                      "description": "Unique identifier of the sent message."
                    },
                    "recipient": {
                      "type": "string",
                      "description": "The phone number the SMS was sent to."
                    }
                  },
                  "required": [
                    "status_code",
                    "status_message",
                    "message_id",
                    "recipient"
                  ]
                }
                """).RootElement,
            };

        public OzMcpCallToolResult HandleToolCall(IDictionary<string, JsonElement> arguments, OzJsonRpcRequest request)
        {
            // The user context is required because the message is sent through that user's
            // messaging.
            var user = request.Context?.User ?? throw new OzMcpProtocolException(OzMcpErrorCode.InternalError, "User context is missing.");

            // A null argument dictionary is reported as InvalidRequest.
            if (arguments is null)
            {
                throw new OzMcpProtocolException(OzMcpErrorCode.InvalidRequest, "Arguments are missing.");
            }

            // A missing required key is reported as InvalidRequest, as for sms_text below.
            if (!arguments.TryGetValue("to_phone_number", out var toPhoneNumberJsonElement))
            {
                throw new OzMcpProtocolException(OzMcpErrorCode.InvalidRequest, "The 'to_phone_number' argument is missing.");
            }

            if (!arguments.TryGetValue("sms_text", out var smsTextJsonElement))
            {
                throw new OzMcpProtocolException(OzMcpErrorCode.InvalidRequest, "The 'sms_text' argument is missing.");
            }

            // GetString returns null for a JSON null and throws InvalidOperationException for a
            // non-string value such as a number.
            var toPhoneNumber = toPhoneNumberJsonElement.GetString();
            var smsText = smsTextJsonElement.GetString();

            var message = new OzMessage()
            {
                ToAddress = toPhoneNumber,
                Text = smsText,
            };
            message.Tags.AddTag("Type", "SMS:TEXT");
            // The delivery task's ID is what the client receives as message_id.
            var deliveryTask = new OzMessageDeliveryTask(message);

            // The structured result below uses fixed values: status_code is always 0 with an
            // "accepted" message, and it is built after Out returns, not from a provider response.
            user.Msg.Out(deliveryTask);

            var structured = new
            {
                status_code = 0,
                status_message = "Message accepted for delivery.",
                message_id = deliveryTask.ID,
                recipient = message.ToAddress
            };

            // The text block echoes the recipient and the message text back to the client.
            var result = new OzMcpCallToolResult()
            {
                Content = [new OzMcpTextContentBlock() { Text = $"SMS sent to {toPhoneNumber}: \"{smsText}\"" }],
                StructuredContent = JsonSerializer.SerializeToElement(structured)
            };
            return result;
        }
    }
}
