/*
 * Posts a JSON body to a URL and turns the reply into a success flag plus an error text. Both
 * overloads follow the same path: serialize the request, ensure a Content-Type header, POST
 * through OzHttpClient, then reject a failed post, an empty reply, a reply that will not
 * deserialize, or a non-OK status. The raw reply text is returned through responseString on every
 * path, so callers can log it even when parsing fails.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public static class OzJsonApiClient
    {
        #region new implementation

        /// <summary>
        /// Typed form: the status field of T must equal "OK" exactly; for example status "ERROR"
        /// with errormessage "bad key" yields false and "Json response status error. bad key".
        /// </summary>
        public static bool HttpJSONRequest<T>(string url, OzJsonApiRequest request, out T response, out string responseString, out string errorMessage, Dictionary<string, string> requestHeaders = null)
            where T : OzJsonApiResponse
        {
            string jsonRequest = OzSerialize.SerializeNJSON(request);
            OzHttpUploadParams req = new OzHttpUploadParams
            {
                Url = url
            };

            // A null header set is replaced by a new dictionary; a supplied one is changed in
            // place, gaining Content-Type only when the caller did not set it.
            if (requestHeaders == null)
            {
                requestHeaders = new Dictionary<string, string>();
                requestHeaders.Add("Content-Type", "application/json");
            }
            else if (!requestHeaders.ContainsKey("Content-Type"))
                requestHeaders.Add("Content-Type", "application/json");

            req.RequestHeaders = requestHeaders;
            req.PostData = jsonRequest;

            // On post failure the response stays at its default and the error text carries the
            // client's Error value.
            if (!OzHttpClient.HttpPOST(req))
            {
                errorMessage = "Http json post error. " + req.Error;
                response = default(T);
                responseString = req.ResponseString;
                return false;
            }

            responseString = req.ResponseString;
            // An empty or null body counts as failure even when the post itself succeeded.
            if (string.IsNullOrEmpty(req.ResponseString))
            {
                errorMessage = "Empty json response received from server.";
                response = default(T);
                return false;
            }

            if (!OzSerialize.DeserializeNJSON(responseString, out response, out errorMessage))
            {
                // The deserializer's own message is prefixed so callers can tell this stage apart
                // from transport errors.
                errorMessage = "Json response deserialization error. " + errorMessage;
                return false;
            }

            if (response.status != "OK")
            {
                errorMessage = "Json response status error. " + response.errormessage;
                return false;
            }

            errorMessage = null;
            return true;
        }

        //------------------------------------------------------------------------------------------

        // for backwards api compatibilit purposes
        public static bool HttpJSONRequest(string url, Dictionary<string, string> request, out Dictionary<string, string> response, out string responseString, out string errorMessage, Dictionary<string, string> requestHeaders = null)
        {
            // Dictionary form: request and reply are flat string maps, and the status check below
            // is looser than in the typed form.
            string jsonRequest = OzSerialize.SerializeNJSON(request);
            OzHttpUploadParams req = new OzHttpUploadParams
            {
                Url = url
            };

            if (requestHeaders == null)
            {
                requestHeaders = new Dictionary<string, string>();
                requestHeaders.Add("Content-Type", "application/json");
            }
            else if (!requestHeaders.ContainsKey("Content-Type"))
                requestHeaders.Add("Content-Type", "application/json");

            req.RequestHeaders = requestHeaders;
            req.PostData = jsonRequest;

            if (!OzHttpClient.HttpPOST(req))
            {
                responseString = req.ResponseString;
                errorMessage = "Http json post error. " + req.Error;
                response = null;
                return false;
            }

            responseString = req.ResponseString;
            if (string.IsNullOrEmpty(req.ResponseString))
            {
                errorMessage = "Empty json response received from server.";
                response = null;
                return false;
            }

            if (!OzSerialize.DeserializeNJSON(responseString, out response, out errorMessage))
            {
                errorMessage = "Json response deserialization error. " + errorMessage;
                return false;
            }
            // A reply with no status key counts as success; only a present status other than OK
            // fails, and then errorMessage is the server's errormessage alone, without the prefix
            // the typed form adds.
            if (response.ContainsKey("status") && response["status"] != "OK")
            {
                if (response.ContainsKey("errormessage") && !string.IsNullOrEmpty(response["errormessage"]))
                {
                    if (string.IsNullOrEmpty(response["errormessage"]))
                        errorMessage = "Json response status error. ";
                    else
                        errorMessage = response["errormessage"];
                }
                else
                    errorMessage = "Json response status error with no error message.";
                return false;
            }

            errorMessage = null;
            return true;
        }

        #endregion

    }
}
