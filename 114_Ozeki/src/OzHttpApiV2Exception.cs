using System;

namespace Ozeki;

/// <summary>
/// Custom exception carrying precise HTTP response status codes and descriptions.
/// Allows service endpoints to safely throw structured domain execution errors
/// without relying on fragile string parsing in the request pipeline.
/// </summary>
public sealed class OzHttpApiV2Exception : Exception
{
    /// <summary>
    /// Gets the HTTP status code to be printed in the response headers (e.g. 400, 401, 404, 409).
    /// </summary>
    public int Code { get; }

    /// <summary>
    /// Gets the detailed error description to be serialized in the `OzApiErrorResponse` payload.
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// Gets a remediation action hint describing how the client can resolve the issue.
    /// </summary>
    public string Action { get; }

    /// <summary>
    /// Initializes a new exception with a custom HTTP status code, description, and remediation action.
    /// </summary>
    /// <param name="code">The HTTP status code (e.g. 422, 400).</param>
    /// <param name="description">The human-readable error message.</param>
    /// <param name="action">The specific remediation steps/suggestions.</param>
    public OzHttpApiV2Exception(int code, string description, string action) : base(description)
    {
        // The code is stored without checks; any integer becomes the response status. InvalidJson
        // and ValidationError both use 422, so only Description and Action tell them apart.
        Code = code;
        // Also passed to the base class as the exception message.
        Description = description;
        // The factories substitute their default hint only for null, so an empty string reaches
        // the client empty. MethodNotAllowed takes no hint at all.
        Action = action;
    }

    /// <summary>
    /// Creates a BadRequest (400) exception.
    /// </summary>
    public static OzHttpApiV2Exception BadRequest(string description, string? action = null)
        => new OzHttpApiV2Exception(400, description, action ?? "Verify that all required request headers and parameters are provided and valid.");

    /// <summary>
    /// Creates an Unauthorized (401) exception.
    /// </summary>
    public static OzHttpApiV2Exception Unauthorized(string description, string? action = null)
        => new OzHttpApiV2Exception(401, description, action ?? "Provide valid credentials in the 'Authorization' header using Bearer or Basic authentication.");

    /// <summary>
    /// Creates a Forbidden (403) exception.
    /// </summary>
    public static OzHttpApiV2Exception Forbidden(string description, string? action = null)
        => new OzHttpApiV2Exception(403, description, action ?? "Ensure your account has permission to access the requested resource.");

    /// <summary>
    /// Creates a NotFound (404) exception.
    /// </summary>
    public static OzHttpApiV2Exception NotFound(string description, string? action = null)
        => new OzHttpApiV2Exception(404, description, action ?? "Verify that the requested resource identifier and URL path are correct.");

    /// <summary>
    /// Creates a Conflict (409) exception.
    /// </summary>
    public static OzHttpApiV2Exception Conflict(string description, string? action = null)
        => new OzHttpApiV2Exception(409, description, action ?? "Use PUT to replace the existing configuration or DELETE to remove it first.");

    /// <summary>
    /// Creates a MethodNotAllowed (405) exception.
    /// </summary>
    public static OzHttpApiV2Exception MethodNotAllowed(string method, string path)
        => new OzHttpApiV2Exception(405, $"HTTP method '{method}' is not supported for endpoint '{path}'.", "Use an allowed HTTP method for this endpoint as documented in the API specification.");

    /// <summary>
    /// Creates a PayloadTooLarge (413) exception.
    /// </summary>
    public static OzHttpApiV2Exception PayloadTooLarge(string description, string? action = null)
        => new OzHttpApiV2Exception(413, description, action ?? "Upload a smaller file that fits within the configured maximum file size limit.");

    /// <summary>
    /// Creates an InsufficientStorage (507) exception.
    /// </summary>
    public static OzHttpApiV2Exception InsufficientStorage(string description, string? action = null)
        => new OzHttpApiV2Exception(507, description, action ?? "Delete unused media files or increase the user's storage quota before uploading again.");

    /// <summary>
    /// Creates an InvalidJson (422) exception.
    /// </summary>
    public static OzHttpApiV2Exception InvalidJson(string description, string? action = null)
        => new OzHttpApiV2Exception(422, description, action ?? "Ensure the request body contains valid, well-formed JSON syntax matching the schema.");

    /// <summary>
    /// Creates a ValidationError (422) exception.
    /// </summary>
    public static OzHttpApiV2Exception ValidationError(string description, string? action = null)
        => new OzHttpApiV2Exception(422, description, action ?? "Correct the request parameter or body according to the API specification.");

    /// <summary>
    /// Creates an InternalServerError (500) exception.
    /// </summary>
    public static OzHttpApiV2Exception InternalServerError(string description, string? action = null)
        => new OzHttpApiV2Exception(500, description, action ?? "Retry the request later or contact system administrator if the issue persists.");

    /// <summary>
    /// Builds a serialized error response DTO for the message boundary.
    /// </summary>
    public Ozeki.HttpApiV2.Models.OzApiErrorResponse ToApiErrorResponse()
    {
        // The timestamp is taken when the response is built, not when the exception was thrown,
        // and carries the server's local offset.
        return new Ozeki.HttpApiV2.Models.OzApiErrorResponse(
            new Ozeki.HttpApiV2.Models.OzApiErrorDetail(Code, Description, Action, DateTimeOffset.Now));
    }
}
