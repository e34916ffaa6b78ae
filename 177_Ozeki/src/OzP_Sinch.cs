/*
 * Validates Sinch HTTP responses by status code alone. Any success status passes without the body
 * being read. Each listed failure status throws an exception with a fixed message, and 400 and 403
 * also append the response's top-level "text" value. Any other failure status falls to a generic
 * message that points to the log.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzP_Sinch", Namespace = "Ozeki")]
    class OzP_Sinch
        : OzP_HttpRestSMS
    {
        public OzP_Sinch()
        {
        }
        public OzP_Sinch(OzConf_P_Sinch conf)
            : base(conf)
        {
        }

        protected override void ValidateResponse_ThrowIfFailed(JToken jsonRoot, OzHttpDownloadParams reqParams)
        {
            // On success the body is not examined at all, so a success response carrying error
            // text still counts as sent.
            if (reqParams.IsSuccessResponseStatusCode)
                return;

            readHttpErrorAndThrowException(jsonRoot, reqParams);
        }

        void readHttpErrorAndThrowException(JToken jsonRoot, OzHttpDownloadParams reqParams)
        {
            // Every branch throws, so this method never returns normally. Example: status 400 with
            // a body whose "text" is "x" gives "The request does not conform to the API. x".
            switch (reqParams.ResponseStatusCode)
            {
                // Sinch API Error Codes
                case HttpStatusCode.BadRequest:
                    // return the error text of the response to the application
                    string badRequestInfo = readErrorInformation(jsonRoot);

                    throw new Exception("The request does not conform to the API. " + badRequestInfo);

                case HttpStatusCode.Unauthorized:

                    throw new Exception("Authentication token is invalid for this service plan.");

                case HttpStatusCode.Forbidden:
                    string forbiddenInfo = readErrorInformation(jsonRoot);

                    throw new Exception("The request syntax is valid but cannot be performed. " + forbiddenInfo);

                case HttpStatusCode.NotFound:

                    throw new Exception("The path is invalid or no resource exists with the given ID.");

                case HttpStatusCode.MethodNotAllowed:

                    throw new Exception("The path is valid but not for this method.");

                case HttpStatusCode.UnsupportedMediaType:

                    throw new Exception("The Content-Type header is missing or unsupported. Most operations expect application/json.");

                case HttpStatusCode.InternalServerError:

                    throw new Exception("An unexpected internal error occurred and the request was not processed.");

                case HttpStatusCode.ServiceUnavailable:

                    throw new Exception("The service is unable to perform the request at this point. Most likely due to a required subsystem being unavailable.");

                // Covers any failure status not listed above.
                default:

                    throw new Exception("Request failed. See log for more information.");
            }
        }

        private string readErrorInformation(JToken jsonRoot)
        {
            // Reads only the top-level "text" field; if it is missing, the fallback "No error
            // description." is appended instead.
            var error = jsonRoot["text"];

            return error?.ToString() ?? "No error description.";
        }
    }
}
