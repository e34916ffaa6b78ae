using System;
using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
    /// <summary>
    /// Custom exception representing a handled HTTP API V2 business or validation error.
    /// </summary>
    public sealed class OzHttpApiV2Exception : Exception
    {
        /// <summary>
        /// Unique positive numeric code identifying this error condition.
        /// </summary>
        public int Code { get; }

        /// <summary>
        /// Human-readable description of the error.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Recommended action to resolve or recover from the error.
        /// </summary>
        public string Action { get; }

        /// <summary>
        /// The description doubles as the exception message so logs show the same text as the
        /// client.
        /// </summary>
        public OzHttpApiV2Exception(int code, string description, string action) : base(description)
        {
            Code = code;
            Description = description;
            Action = action;
        }

        /// <summary>
        /// Creates an Unauthorized error (401).
        /// </summary>
        public static OzHttpApiV2Exception Unauthorized(string description, string action = null)
        {
            return new OzHttpApiV2Exception(
                401,
                description,
                action ?? "Provide valid credentials in the 'Authorization' header using Bearer or Basic authentication.");
        }

        /// <summary>
        /// Creates a NotFound error (404).
        /// </summary>
        public static OzHttpApiV2Exception NotFound(string description, string action = null)
        {
            return new OzHttpApiV2Exception(
                404,
                description,
                action ?? "Verify that the requested resource identifier and URL path are correct.");
        }

        /// <summary>
        /// Creates a Conflict error (409).
        /// </summary>
        public static OzHttpApiV2Exception Conflict(string description, string action = null)
        {
            // The default action assumes the conflict is an existing webhook configuration.
            return new OzHttpApiV2Exception(
                409,
                description,
                action ?? "Use PUT to replace the existing configuration or DELETE to remove it first.");
        }

        /// <summary>
        /// Creates a MethodNotAllowed error (405).
        /// </summary>
        public static OzHttpApiV2Exception MethodNotAllowed(string method, string path)
        {
            return new OzHttpApiV2Exception(
                405,
                $"HTTP method '{method}' is not supported for endpoint '{path}'.",
                "Use an allowed HTTP method for this endpoint as documented in the API specification.");
        }

        /// <summary>
        /// Creates an InvalidJson error (422).
        /// </summary>
        public static OzHttpApiV2Exception InvalidJson(string description, string action = null)
        {
            // Malformed JSON and failed validation share status 422 and differ only in their
            // default action text.
            return new OzHttpApiV2Exception(
                422,
                description,
                action ?? "Ensure the request body contains valid, well-formed JSON syntax matching the schema.");
        }

        /// <summary>
        /// Creates a ValidationError error (422).
        /// </summary>
        public static OzHttpApiV2Exception ValidationError(string description, string action = null)
        {
            return new OzHttpApiV2Exception(
                422,
                description,
                action ?? "Correct the request parameter or body according to the API specification.");
        }

        /// <summary>
        /// Creates an InternalServerError error (500).
        /// </summary>
        public static OzHttpApiV2Exception InternalServerError(string description, string action = null)
        {
            return new OzHttpApiV2Exception(
                500,
                description,
                action ?? "Retry the request later or contact system administrator if the issue persists.");
        }

        /// <summary>
        /// Converts the exception into an error response model.
        /// </summary>
        public OzApiErrorResponse ToApiErrorResponse()
        {
            // The timestamp is taken when the response is built, not when the exception was
            // thrown.
            return new OzApiErrorResponse(new OzApiErrorDetail(Code, Description, Action, DateTimeOffset.Now));
        }
    }
}
