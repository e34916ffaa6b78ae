/*
 * Decides whether the installed license codes entitle this machine to a given release. Codes are
 * read from a single serial file or a license directory, then hashed, joined and combined with an
 * encrypted access code and the hardware ID. checkEligibility first re-validates a cached response
 * file and otherwise posts a query to the activation server. A response is accepted only if its
 * status is OK, its hash and device ID echo the request, its RSA signature verifies, and its
 * expiry is not before the release date. Accepted responses are written back to the cache file.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace Ozeki
{
    public static class OzVersionUpdateCheck
    {
        /// <summary>
        /// Step 1:  Generate request
        /// Hashes the given license codes and generates a request to Ozeki product activation server.
        /// </summary>
        /// <returns>JSON request for the product activation server</returns>
        public static string GenerateRequest(string[] licensecodes, string releaseDate, out string licenseCodeHash, out string accessCode, out string deviceId)
        {
            // licenseCodeHash is each code passed through CyneTraStrings.md5, joined by ';' in
            // input order: codes A and B give "md5(A);md5(B)". An empty array gives an empty
            // string. The order matters because the server echoes this exact string and it is part
            // of the signed text.
            StringBuilder lichashbuilder = new StringBuilder();
            foreach (string l in licensecodes)
            {
                if (lichashbuilder.Length > 0) lichashbuilder.Append(";");
                string md5 = CyneTraStrings.md5(l);
                lichashbuilder.Append(md5);
            }
            licenseCodeHash = lichashbuilder.ToString();

            // The device ID is the machine's hardware ID, and
            // processVersionUpdateActivationResponse later requires the response to repeat it
            // unchanged.
            accessCode = OzFeatureEncryption.EncryptAES(OzFeatureVersionUpdate.PW, licenseCodeHash);
            deviceId = OzFeatureMyComputer.HardwareID;

            return GenerateRequestJson(licenseCodeHash, accessCode, releaseDate, deviceId);
        }

        private static string GenerateRequestJson(string licenseCodeHash, string accessCode, string releaseDate, string deviceId)
        {
            // The request carries the fixed action "query" plus the four values.
            // GetVersionUpdateElibibiltyFromServer builds its POST body through this same method.
            Dictionary<string, string> parameters = new Dictionary<string, string>() { { "action", "query" }
                                                                                     , { "licenseCodeHash", licenseCodeHash }
                                                                                     , { "accessCode", accessCode }
                                                                                     , { "releaseDate", releaseDate }
                                                                                     , { "deviceId", deviceId }};

            return OzSerialize.SerializeNJSON(parameters);
        }

        /// <summary>
        /// Verify RSA signature of product activation response (response may include version update message)
        /// </summary>
        public static bool VerifyResponseJson(string versionUpdateFile, string response
                                             , string licenseCodeHash, string releaseDate, string deviceId
                                             , out string error
                                             )
        {
            Dictionary<string, string> resp;
            string herror;

            // Response text that is not a flat string-to-string JSON object is rejected here,
            // before any field is inspected.
            if (false == OzSerialize.DeserializeNJSON<Dictionary<string, string>>(response, out resp, out herror))
            {
                error = "Could not process response from product activation server. JSON deserialization failed. " + herror;
                return false;
            }

            // After the response is accepted, it is cached to versionUpdateFile so a later
            // checkEligibility can accept it without contacting the server. Any rejection reason
            // is then replaced by the generic message below.
            if (false != processVersionUpdateActivationResponse(resp, licenseCodeHash, releaseDate, deviceId, out error))
            {
                saveVersionUpdateDetailsIntoFile(versionUpdateFile, resp, out error);
                error = "";
                return true;
            }

            error = "Manual version update code verification failed";
            return false;
        }

        ///////////////////////////////////////////////////////
        #region Get license code
        /// <summary>
        /// If error occurs, licensecodes will be Null (Nothing)
        /// </summary>
        public static bool getInstalledLicenseCodes(string licenseCodeLocation, out string[] licenseCodes)
        {            
            // Dispatch is by path suffix. A path ending in either serial file name is read as one
            // file holding one code, and anything else is treated as a license directory. A null
            // path throws in EndsWith.
            if (licenseCodeLocation.EndsWith("OzekiNG.serial"))
            {
                return getInstalledLicenseCode_OzekiNG(licenseCodeLocation, out licenseCodes);
            }
            else if (licenseCodeLocation.EndsWith("OzekiSDK.serial"))
            {
                return getInstalledLicenseCode_OzekiSDK(licenseCodeLocation, out licenseCodes);
            }
            else
            {
                return getInstalledLicenseCodes_Ozeki10(licenseCodeLocation, out licenseCodes);
            }
        }

        /// <summary>
        /// Both serial-file variants are read the same way and yield a one-element array.
        /// </summary>
        private static bool getInstalledLicenseCode_OzekiNG(string licenseCodeFile, out string[] licenseCodes)
        {
            return readLicenseCodeFromFile(licenseCodeFile, out licenseCodes);
        }

        private static bool getInstalledLicenseCode_OzekiSDK(string licenseCodeFile, out string[] licenseCodes)
        {
            return readLicenseCodeFromFile(licenseCodeFile, out licenseCodes);
        }

        /// <summary>
        /// Read non-trial license codes from Ozeki 10 license code directory
        /// </summary>
        /// <param name="licenseCodes">License codes ordered by value</param>
        private static bool getInstalledLicenseCodes_Ozeki10(string licenseCodeDir, out string[] licenseCodes)
        {
            // Trial codes are excluded. If none remain, or every remaining serial number is blank
            // after trimming, the method fails with licenseCodes still null.
            licenseCodes = null;

            List<OzLicenseCode> hlist = OzLicenseCodeManager.CreateInstance(licenseCodeDir).Select().Where(x => !x.IsTrial).Query();
            if (0 == hlist.Count)
            {
                return false;
            }
            List<string> licenselist = new List<string>();
            foreach (var h in hlist)
            {
                string lic = h.SerialNumber.Trim();
                if (!string.IsNullOrEmpty(lic))
                    licenselist.Add(lic);
            }
            if (licenselist.Count == 0) return false;

            // Sorting makes the joined hash independent of the order the manager returns codes, so
            // the same license set gives the same licenseCodeHash; {"B","A"} becomes {"A","B"}.
            List<string> coll = licenselist.OrderBy(n => n).ToList();
            licenseCodes = coll.ToArray();

            return true;
        }

        private static bool readLicenseCodeFromFile(string licenseCodeFile, out string[] licenseCodes)
        {
            licenseCodes = null;

            // A missing file, a failed read, or content that is blank after trimming returns false
            // with licenseCodes null. Otherwise the whole trimmed content becomes the single code.
            if (!File.Exists(licenseCodeFile)) return false;
            string licenseCode;
            string error;

            if (!ZenbeNex.ReadFile(licenseCodeFile, out licenseCode, out error))
                return false;

            licenseCode = licenseCode.Trim();

            if (string.IsNullOrEmpty(licenseCode))
                return false;

            licenseCodes = new string[1];
            licenseCodes[0] = licenseCode;

            return true;
        }
        #endregion


        ///////////////////////////////////////////////////////
        #region Check eligibility

        public static bool checkEligibility(string versionUpdateFile, string[] licensecodes, string releaseDate, out string error)
        {
            // error starts with a generic message so a fall-through to the final return false
            // still reports something. Each attempt below overwrites it with its own reason, and
            // the last one tried wins.
            error = "Eligibility check failed.";

            try
            {
                // A null array throws here and is reported through the catch. An empty array is
                // rejected because its hash would be empty.
                if (licensecodes.Length == 0)
                {
                    error = "No valid license codes found.";
                    return false;
                }

                string licenseCodeHash, accessCode, deviceId;

                // Only the out values are used. The returned JSON is discarded because the server
                // path rebuilds it from these values.
                GenerateRequest(licensecodes, releaseDate, out licenseCodeHash, out accessCode, out deviceId);

                Dictionary<string, string> versionUpdateDetails;

                // The cache is accepted only if it still passes the full check for the current
                // codes, device and release date. If it does not, control falls through to the
                // server. For example, a cache whose versionUpdateUntil is earlier than a newer
                // releaseDate is rejected, and the server is asked again.
                if (getVersionUpdateDetailsFromFile(versionUpdateFile, out versionUpdateDetails, out error))
                {
                    if (processVersionUpdateActivationResponse(versionUpdateDetails, licenseCodeHash, releaseDate, deviceId, out error))
                    {
                        error = "";
                        return true;
                    }
                }

                // A fresh server response goes through the same check and, if accepted, replaces
                // the cache file.
                if (GetVersionUpdateElibibiltyFromServer(licenseCodeHash, accessCode, releaseDate, deviceId, out versionUpdateDetails, out error))
                {
                    if (processVersionUpdateActivationResponse(versionUpdateDetails, licenseCodeHash, releaseDate, deviceId, out error))
                    {
                        saveVersionUpdateDetailsIntoFile(versionUpdateFile, versionUpdateDetails, out error);
                        error = "";
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends here as a failed check, such as a date DateTime.Parse cannot
                // read or a response lacking a field indexed during processing.
                error = "Eligibility check error. " + ex.Message;
                return false;
            }

            return false;
        }

        #region versionUpdateDetails


        private static bool getVersionUpdateDetailsFromFile(string versionUpdateFile, out Dictionary<string, string> versionUpdateDetails, out string error)
        {
            string versionUpdateContent = "";

            error = "";
            versionUpdateDetails = null;

            // A missing cache file returns false with an empty error, so checkEligibility moves on
            // to the server quietly. Read and JSON failures do set error, but the server attempt
            // then overwrites it.
            if (!File.Exists(versionUpdateFile))
                return false;

            if (!ZenbeNex.ReadFile(versionUpdateFile, out versionUpdateContent, out error))
                return false;

            versionUpdateContent = versionUpdateContent.Trim();

            string herror;

            if (false == OzSerialize.DeserializeNJSON<Dictionary<string, string>>(versionUpdateContent, out versionUpdateDetails, out herror))
            {
                error = "Could not process response from product activation server. JSON deserialization failed. " + herror;
                return false;
            }

            return true;
        }

        private static bool saveVersionUpdateDetailsIntoFile(string versionUpdateFile, Dictionary<string, string> versionUpdateDetails, out string error)
        {
            // The dictionary is written back as received, keeping the server's fields and
            // signature so the cache can be re-verified on a later run.
            string versionUpdateDetailsJson = OzSerialize.SerializeNJSON(versionUpdateDetails);

            if (!ZenbeNex.SaveFile(versionUpdateFile, versionUpdateDetailsJson, out error))
                return false;

            return true;
        }


        /// <summary>
        /// Download version update license from Ozeki product activation server.
        /// </summary>
        /// <returns>
        /// If succeeded, license code version update will be stored in versionUpdateDetails
        /// </returns> 
        private static bool GetVersionUpdateElibibiltyFromServer(string licenseCodeHash, string accessCode, string releaseDate, string deviceId, out Dictionary<string, string> versionUpdateDetails, out string error)
        {
            versionUpdateDetails = null;

            string VersionUpdateQueryURL = "https://activation.example/index.php?srv=versionupdate&api=vuquery";

            string json = GenerateRequestJson(licenseCodeHash, accessCode, releaseDate, deviceId);

            string stringResult;

            // A transport failure and an undecodable reply are reported with different prefixes.
            // In both cases the method returns false.
            if (!OzHttpClient.HttpPOST(VersionUpdateQueryURL, json, out stringResult, out error))
            {
                error = "Could not contact Ozeki product activation server. " + error;
                return false;
            }

            string herror;

            if (false == OzSerialize.DeserializeNJSON<Dictionary<string, string>>(stringResult, out versionUpdateDetails, out herror))
            {
                error = "Could not process response from product activation server. JSON deserialization failed. " + herror;
                return false;
            }

            error = "";

            return true;
        }

        /// <summary>
        /// Verify RSA signature (product activation response) (response may include version update message)
        /// 
        /// Parameters must match received response
        /// </summary>
        private static bool processVersionUpdateActivationResponse(Dictionary<string, string> resp
                                                                 , string licenseCodeHash, string releaseDate, string deviceId
                                                                 , out string error
                                                                 )
        {
            // Only status and statusMessage are tested for presence. licenseCodeHash, deviceId,
            // versionUpdateUntil and signature are indexed directly below, so a response lacking
            // any of them throws KeyNotFoundException.
            if (!resp.ContainsKey("status") || !resp.ContainsKey("statusMessage"))
            {
                error = "Invalid json response received. No status information present.";
                return false;
            }

            // A non-OK status passes the server's own statusMessage through as the error.
            if (resp["status"] != "OK")
            {
                error = resp["statusMessage"];
                return false;
            }

            // The echoed hash and device ID must equal the caller's values exactly, so a response
            // issued for other codes or another machine is refused before the signature check.
            if (resp["licenseCodeHash"] != licenseCodeHash)
            {
                error = "Invalid license code hash in response";
                return false;
            }

            if (resp["deviceId"] != deviceId)
            {
                error = "Invalid device id in response";
                return false;
            }

            string VersionUpdateUntil = resp["versionUpdateUntil"];
            string signature = resp["signature"];

            // The signed text is licenseCodeHash, deviceId and versionUpdateUntil joined by '*',
            // as in "H*D*U". Changing any part, including the expiry, makes the signature fail
            // against PublicKey.
            if (!OzFeatureEncryption.IsSignatureValid(licenseCodeHash + "*" + deviceId + "*" + VersionUpdateUntil
                                                      , signature, OzFeatureVersionUpdate.PublicKey))
            {
                error = "Invalid RSA signature. Authorization failed.";
                return false;
            }

            // Eligibility holds when the release date is on or before versionUpdateUntil, so equal
            // dates pass. Both strings go through DateTime.Parse and must be in a format it
            // accepts, or it throws.
            if (DateTime.Parse(releaseDate) > DateTime.Parse(VersionUpdateUntil))
            {
                error = "You are not eligible for this release.";
                return false;
            }

            error = "";
            return true;
        }

        #endregion
        #endregion
    }
}
