using CyneTra;
using System;

namespace garviNiaClient
{
    /// <summary>
    /// Error codes implementation for GatewayADK.
    /// </summary>
    public class OzError : OzErrorLog
    {
        /// <summary>
        /// Error base definition.
        /// </summary>
        private const int ERROR_BASE = 4600;

        # region ================ Errors from 4601 to 4699

        /// <summary>
        /// The outcome of an HTTPRequest is not 200 (OK)
        /// Error code: 4601
        /// </summary>
        public const int ERROR_HTTPREQUEST = ERROR_BASE + 1;

        /// <summary>
        /// An unknown text encoding is specified for the custom parameter 'textencoding'.
        /// The driver uses its default encoding.
        /// Error code: 4602
        /// </summary>
        public const int ERROR_INVALID_ENCODING = ERROR_BASE + 2;

        /// <summary>
        /// Unexpected firewall error or empty response has been received from the server.
        /// Error code: 4603
        /// </summary>
        public const int ERROR_EMPTY_RESPONSE = ERROR_BASE + 3;

        /// <summary>
        /// Unexpected response has been received from the server.
        /// Error code: 4604
        /// </summary>
        public const int ERROR_UNEXPECTED_RESPONSE = ERROR_BASE + 4;

        /// <summary>
        /// The SMSC rejected the message.
        /// Error code: 4605
        /// </summary>
        public const int ERROR_SMSC_REJECTED = ERROR_BASE + 5;

        /// <summary>
        /// Error occured while computing the MD5 hash.
        /// Error code: 4606
        /// </summary>
        public const int ERROR_MD5HASHCOMPUTE = ERROR_BASE + 6;

        /// <summary>
        /// Error occured while processing the certificate file.
        /// Error code: 4607
        /// </summary>
        public const int ERROR_CERTIFICATE = ERROR_BASE + 7;
        #endregion

        # region ================ Inform message from 4608 to 4697
        /// <summary>
        /// Informative base definition.
        /// </summary>
        private const int INFO_BASE = ERROR_BASE + 8;

        /// <summary>
        /// HTTP request has been sent.
        /// Error code: 4608
        /// </summary>
        public const int INFO_REQUEST_SENT = INFO_BASE;

        /// <summary>
        /// HTTP response has been received.
        /// Error code: 4609
        /// </summary>
        public const int INFO_RESPONSE_RECEIVED = INFO_BASE + 1;
        #endregion

        /// <summary>
        /// Constructor for 'OzError' class.
        /// </summary>
        /// <param name="defaultLogger">CyneTra.OzLogger. Default logger you are going to use. Set it to null the default one will be used.</param>
        public OzError(OzLogger defaultLogger)
            : base(defaultLogger)
        {
        }


        /// <summary>
        /// Returns the description of the error code.
        /// </summary>
        /// <param name="errorcode">Integer. Error code</param>
        /// <param name="paramsUrl">Params received by the gateway, may be useful for debugging.</param>
        /// <returns>String</returns>
        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            // paramsUrl is not read here; only errorcode picks the text, and bracketed tokens such
            // as [MSG] come back unreplaced.
            switch (errorcode)
            {
                #region ------------- Errors -------------
                case ERROR_HTTPREQUEST:
                    return "HTTP Request Error. [MSG]";
                case ERROR_INVALID_ENCODING:
                    // This text promises a utf8 fallback, so it has to match whatever encoding the
                    // driver really falls back to.
                    return "Unknown encoding '[ENCNAME]'. utf8 is going to be used.";
                case ERROR_EMPTY_RESPONSE:
                    return "Unexpected empty response has been received from the server.";
                case ERROR_UNEXPECTED_RESPONSE:
                    return "Unexpected response has been received from the server.";
                case ERROR_SMSC_REJECTED:
                    return "The SMSC rejected the message. [MSG]";
                case ERROR_MD5HASHCOMPUTE:
                    return "Error occured while computing the MD5 hash: [MSG]";
                case ERROR_CERTIFICATE:
                    return "Error occured while processing certificate file. [MSG]";

                #endregion ------------- Errors -------------

                #region ------------- Debug/Information -------------
                // Info texts carry a [URL] token where the error texts mostly carry [MSG], so each
                // code keeps its own token name.
                case INFO_REQUEST_SENT:
                    return "HTTP request sent to [URL]";
                case INFO_RESPONSE_RECEIVED:
                    return "HTTP response received from [URL]";
                #endregion -------------

                // A code with no text, including codes from other ranges, gets an empty string
                // rather than null or an exception.
                default:
                    return "";
            }

        }

        /// <summary>
        /// Returns if the error is an error or not.
        /// </summary>
        /// <param name="errorCode">Integer. Error code.</param>
        /// <returns>Bool</returns>
        public override bool IsError(int errorCode)
        {
            // The range starts at ERROR_BASE itself, 4600, although no constant uses that value.
            // The upper bound is INFO_BASE, not the last error constant, so the two checks depend
            // on where INFO_BASE sits.
            if (errorCode >= ERROR_BASE && errorCode < INFO_BASE)
                return true;

            return false;
        }

        /// <summary>
        /// Returns if the error is an warning or not.
        /// </summary>
        /// <param name="errorCode">Integer. Error code.</param>
        /// <returns>Bool</returns>
        public override bool IsWarning(int errorCode)
        {
            // No warning to be implemented.
            return false;
        }

        /// <summary>
        /// Returns if the error is an info or not.
        /// </summary>
        /// <param name="errorCode">Integer. Error code.</param>
        /// <returns>Bool</returns>
        public override bool IsInfo(int errorCode)
        {
            // There is no upper bound, so any code at or above INFO_BASE counts as info, whichever
            // class it comes from. Since IsWarning always returns false, each code falls into at
            // most one of the three classes.
            if (errorCode >= INFO_BASE)
                return true;

            return false;
        }

    }
}
