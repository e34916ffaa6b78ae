/*
 * Models an SNPP command PDU whose wire text is just its keyword. Command keeps that keyword.
 * ToPDUString writes it out, and SetValuesFromString reads it back as the first space-separated
 * word of a line. Subclasses add an argument after the keyword.
 */
using Ozeki;
using System;


namespace Ozeki
{
    /// <summary>
    /// SNPP paging network request/indication PDUs
    /// </summary>
    public class OzPDU_SNPP_Operation : OzPDU_SNPP
    {
        //--------------------------------------------------------------------------

        /// <summary>
        /// SNPP command keyword
        /// </summary>
        public string Command = null;

        //--------------------------------------------------------------------------
        //--------------------------------------------------------------------------
        #region CONSTRUCTORS
        /// <summary>
        /// reserved
        /// </summary>
        public OzPDU_SNPP_Operation()
            : base()
        {
        }

        /// <summary>
        /// Implicitly runs the base constructor, then stores the keyword that ToPDUString sends.
        /// </summary>
        public OzPDU_SNPP_Operation(string command)
        {
            Command = command;
        }
        #endregion
        //--------------------------------------------------------------------------
        //--------------------------------------------------------------------------
        #region UI_CALLBACKS
        public override string ToPDUString()
        {
            // Only the keyword is sent, for example "QUIT" or "RESE".
            return this.Command;
        }

        public override void SetValuesFromString(OzLogSource logSource, string data)
        {
            // The first space-separated token becomes Command and the rest is ignored; "PAGE
            // 12345" gives Command "PAGE".
            string[] tok = data.Split(' ');
            if (tok.Length == 0)
            {
                OzLogger.Log(logSource, LogLevel.Warning, "Invalid data received: '" + data + "'");
                return;
            }
            Command = tok[0];
        }
        #endregion USER_INTERFACE_CALLBACKS

    }

}
