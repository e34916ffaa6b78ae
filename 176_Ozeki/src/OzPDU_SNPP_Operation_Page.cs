/*
 * Defines four SNPP command PDUs. PAGE carries a recipient after its keyword, while QUIT, RESE and
 * SEND consist of the keyword alone. Each passes its keyword to OzPDU_SNPP_Operation, whose
 * ToPDUString produces the wire text. The Page class overrides writing and reading so that the
 * recipient follows the keyword, separated by one space.
 */
using Ozeki;
using System;


namespace Ozeki
{
    /// <summary>
    /// Operation PDU PAGE
    /// </summary>
    public class OzPDU_SNPP_Operation_Page : OzPDU_SNPP_Operation
    {
        /// <summary>
        /// Recipient of the message
        /// </summary>
        public string Recipient;

        #region CONSTRUCTORS
        /// <summary>
        /// reserved
        /// </summary>
        public OzPDU_SNPP_Operation_Page(string recipient)
            : base(@"PAGE")
        {
            Recipient = recipient;
        }
        #endregion

        #region UI_CALLBACKS
        public override string ToPDUString()
        {
            // Recipient "12345" gives "PAGE 12345".
            return Command + @" " + Recipient;
        }

        public override void SetValuesFromString(OzLogSource logSource, string data)
        {
            string[] tok = data.Split(' ');
            if (tok.Length == 0)
            {
                OzLogger.Log(logSource, LogLevel.Warning, "Invalid data received: '" + data + "'");
                return;
            }
            Command = tok[0];
            if (tok.Length > 1)
            {
                // Leading keyword characters are trimmed, then whitespace: "PAGE 12345" gives
                // Recipient "12345", and a bare "PAGE" leaves Recipient unchanged.
                Recipient = data.TrimStart(Command.ToCharArray()).Trim();
            }
        }
        #endregion USER_INTERFACE_CALLBACKS
    }

    /// <summary>
    /// Operation PDU QUIT
    /// </summary>
    public class OzPDU_SNPP_Operation_Quit : OzPDU_SNPP_Operation
    {
        #region CONSTRUCTORS
        /// <summary>
        /// reserved
        /// </summary>
        public OzPDU_SNPP_Operation_Quit()
            : base(@"QUIT")
        {
        }
        #endregion
    }



    /// <summary>
    /// Operation PDU RESE
    /// </summary>
    public class OzPDU_SNPP_Operation_Reset : OzPDU_SNPP_Operation
    {
        #region CONSTRUCTORS
        /// <summary>
        /// reserved
        /// </summary>
        public OzPDU_SNPP_Operation_Reset()
            : base(@"RESE")
        {
        }
        #endregion
    }





    /// <summary>
    /// Operation PDU SEND
    /// </summary>
    public class OzPDU_SNPP_Operation_Send : OzPDU_SNPP_Operation
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Sends the bare keyword SEND with no argument.
        /// </summary>
        public OzPDU_SNPP_Operation_Send()
            : base(@"SEND")
        {
        }
        #endregion
    }
}
