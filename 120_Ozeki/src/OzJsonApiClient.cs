/*
 * Helpers that send a JSON POST through OzHttpClient and interpret the JSON reply. The generic
 * overload deserializes the reply into an OzJsonApiResponse subtype. The dictionary overloads add
 * a timestamp, station and user headers and an optional RSA signature. Every overload reports
 * failure through its boolean result and an error message, and sets responseString when a reply
 * was received.
 */
namespace Ozeki;

public static class OzJsonApiClient
{
    /// <summary>
    /// Success requires all of these: the POST succeeds, the response is not empty, it deserializes
    /// into T, and its status is exactly "OK". If the caller's header dictionary lacks
    /// Content-Type, the header is added to that same dictionary.
    /// </summary>
    public static bool HttpJSONRequest<T>(string url, OzJsonApiRequest request, out T? response, out string? responseString, out string? errorMessage, Dictionary<string, string>? requestHeaders = null) where T : OzJsonApiResponse
    {
        var postDataJSON = OzSerialize.SerializeNJSON(request);

        var par = new OzHttpDownloadParams
        {
            Url = url
        };

        if (requestHeaders == null)
        {
            requestHeaders = [];
            requestHeaders.Add("Content-Type", "application/json");
        }
        else if (!requestHeaders.ContainsKey("Content-Type"))
        {
            requestHeaders.Add("Content-Type", "application/json");
        }

        par.RequestHeaders = requestHeaders;
        par.PostData = postDataJSON;

        if (!OzHttpClient.HttpPOST(par))
        {
            errorMessage = $"Http json post error. {par.Error}";
            response = default;
            responseString = par.ResponseString;

            return false;
        }

        responseString = par.ResponseString;
        if (string.IsNullOrEmpty(par.ResponseString))
        {
            errorMessage = "Empty json response received from server.";
            response = default;

            return false;
        }

        if (!OzSerialize.DeserializeNJSON(responseString!, out response, out errorMessage))
        {
            errorMessage = $"Json response deserialization error. {errorMessage}";
            return false;
        }

        // The comparison is exact and case-sensitive, so a status of "ok" counts as an error.
        if (response!.status != "OK")
        {
            errorMessage = $"Json response status error. {response.errormessage}";
            return false;
        }

        errorMessage = null;

        return true;
    }

    /// <summary>
    /// This is the unsigned form. With no user id and no key, neither the Ozeki-User header nor the
    /// Ozeki-Signature header is sent.
    /// </summary>
    public static bool HttpJSONRequest(string url, Dictionary<string, string> request, out Dictionary<string, string>? response, out string? responseString, out string? errorMessage, Dictionary<string, string>? requestHeaders = null)
        => HttpJSONRequestSigned(url, null, null, request, out response, out responseString, out errorMessage, requestHeaders);

    public static bool HttpJSONRequestSigned(string url, string? userid, OzRSAKeys? privateKey, Dictionary<string, string> request, out Dictionary<string, string>? response, out string? responseString, out string? errorMessage, Dictionary<string, string>? requestHeaders = null)
    {
        response = null;
        responseString = null;

        try
        {
            // The timestamp is added to the caller's own dictionary before serialization, so it is
            // covered by the signature.
            if (!request.ContainsKey("timestamp"))
                request.Add("timestamp", OzDateTime.UtcNowMySQLString);

            var postDataJSON = OzSerialize.SerializeNJSON(request);

            string? signature = null;
            // The signature is computed over the exact JSON text that is posted. Changing the
            // request after this point would make the signature stale.
            if (privateKey != null)
                OzFeatureEncryption.Sign(postDataJSON, privateKey.PrivateKey, out signature);

            var par = new OzHttpDownloadParams
            {
                Url = url
            };

            // The caller's headers are copied with the same comparer, so the header additions
            // below do not change the caller's dictionary.
            if (requestHeaders != null)
                requestHeaders = new Dictionary<string, string>(requestHeaders, requestHeaders.Comparer);

            if (requestHeaders == null)
            {
                requestHeaders = [];
                requestHeaders.Add("Content-Type", "application/json");
            }
            else if (!requestHeaders.ContainsKey("Content-Type"))
            {
                requestHeaders.Add("Content-Type", "application/json");
            }

            // If the caller already supplied an Ozeki-Station, Ozeki-User or Ozeki-Signature
            // header, Add throws. The outer catch then reports the request as failed.
            requestHeaders.Add("Ozeki-Station", OzFeatureMyComputer.StationID);
            if (!string.IsNullOrEmpty(userid))
                requestHeaders.Add("Ozeki-User", userid!);

            if (!string.IsNullOrEmpty(signature))
                requestHeaders.Add("Ozeki-Signature", signature!);

            par.RequestHeaders = requestHeaders;
            par.PostData = postDataJSON;
            // The timeout is fixed at 30 seconds for every call through this method.
            par.TimeoutInSec = 30;

            if (!OzHttpClient.HttpPOST(par))
            {
                responseString = par.ResponseString;
                errorMessage = $"Http json post error. {par.Error}";
                response = null;

                return false;
            }

            // The response is trimmed before the empty check, so a reply made only of whitespace
            // counts as empty.
            responseString = par.ResponseString!.Trim();
            if (string.IsNullOrEmpty(responseString))
            {
                errorMessage = "Empty json response received from server.";
                response = null;

                return false;
            }

            if (!OzSerialize.DeserializeNJSON(responseString, out response, out errorMessage))
            {
                errorMessage = $"Json response deserialization error. {errorMessage}";
                return false;
            }

            // A reply without a "status" key is treated as success. Only a status value other than
            // "OK" fails the request.
            if (response!.ContainsKey("status") && response["status"] != "OK")
            {
                if (response.ContainsKey("errormessage") && !string.IsNullOrEmpty(response["errormessage"]))
                {
                    errorMessage = string.IsNullOrEmpty(response["errormessage"])
                        ? $"Json response status error. "
                        : response["errormessage"];
                }
                else
                {
                    errorMessage = $"Json response status error with no error message.";
                }

                return false;
            }

            errorMessage = null;

            return true;
        }
        catch (Exception ex)
        {
            // Any exception, including one from signing, serialization or the header Add calls,
            // becomes a false result with the exception message appended.
            errorMessage = $"Unexpected json http request error.{ex.Message}";

            return false;
        }
    }
}
