/*
 * Models SNPP reply lines as a numeric code followed by optional message text. The line is written
 * as code, space, message, and read back by converting the first word to an integer and keeping
 * the rest as the message. ResNegative and ResPositive add nothing of their own. OzP_SNPP creates
 * one or the other depending on the received code, then calls SetValuesFromString on it.
 */
using Ozeki;
using System;


namespace Ozeki
{
    /// <summary>
    /// SNPP response PDU
    /// </summary>
    public class OzPDU_SNPP_Response : OzPDU_SNPP
    {
        /// <summary>
        /// SNPP response code
        /// </summary>
        public int Code;

        /// <summary>
        /// Message if Code is error
        /// </summary>
        public string Message;

        #region CONSTRUCTORS
        /// <summary>
        /// reserved
        /// </summary>
        public OzPDU_SNPP_Response()
            : base()
        {
        }

        /// <summary>
        /// Implicitly runs the base constructor, then stores the code and message as given.
        /// </summary>
        public OzPDU_SNPP_Response(int responseCode, string message)
        {
            Code = responseCode;
            Message = message;
        }


        #endregion
        //--------------------------------------------------------------------------
        //--------------------------------------------------------------------------
        #region UI_CALLBACKS


        public override string ToPDUString()
        {
            // Code 250 with message "OK" gives "250 OK"; a null message gives "250 " with a
            // trailing space.
            return Code.ToString()+" "+Message;
        }

        public override void SetValuesFromString(OzLogSource logSource, string data)
        {
            string[] tok = data.Split(' ');
            if (tok.Length == 0)
            {
                OzLogger.Log(logSource, LogLevel.Warning, "Invalid data received: '" + data + "'");
                return;
            }
            string codeToken = tok[0];
            // The first token is converted with CyneTraStrings.ToInt, so "250 OK" gives Code 250.
            Code = CyneTraStrings.ToInt(codeToken);
            if (tok.Length > 1)
            {
                // Strips the code's digits from the start and then the whitespace: "550 Failed"
                // gives Message "Failed", and a bare "550" leaves Message unchanged.
                Message = data.TrimStart(codeToken.ToCharArray()).Trim();
            }
        }
        #endregion USER_INTERFACE_CALLBACKS

    }

    /// <summary>
    /// Negative SNPP response general PDU
    /// </summary>
    public class OzPDU_SNPP_ResNegative : OzPDU_SNPP_Response
    {
        /// <summary>
        /// reserved
        /// </summary>
        public OzPDU_SNPP_ResNegative()
            : base()
        {
        }
    }


    /// <summary>
    /// Positive SNPP Response general PDU
    /// </summary>
    public class OzPDU_SNPP_ResPositive : OzPDU_SNPP_Response
    {
        /// <summary>
        /// reserved
        /// </summary>
        public OzPDU_SNPP_ResPositive()
            : base()
        {

        }
    }
}
