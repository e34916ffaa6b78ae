/*
 * Models the SNPP MESS command, which carries message text after the keyword. It writes "MESS" and
 * the text separated by a space, and reads both back from a received line.
 */
using Ozeki;
using System;


namespace Ozeki
{
    /// <summary>
    /// Operation PDU MESS
    /// </summary>
    public class OzPDU_SNPP_Operation_Message : OzPDU_SNPP_Operation
    {
        /// <summary>
        /// Message Text
        /// </summary>
        public string Text;

        #region CONSTRUCTORS
        /// <summary>
        /// reserved
        /// </summary>
        public OzPDU_SNPP_Operation_Message(string text)
            : base(@"MESS")
        {
            Text = text;
        }
        #endregion

        #region UI_CALLBACKS
        public override string ToPDUString()
        {
            // Text "Hello there" gives "MESS Hello there".
            return Command + @" " + Text;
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
                // Trims the keyword's characters from the start and then the surrounding
                // whitespace: "MESS Hello there" gives Text "Hello there", and a bare "MESS"
                // leaves Text unchanged.
                Text = data.TrimStart(Command.ToCharArray()).Trim();
            }
        }
        #endregion USER_INTERFACE_CALLBACKS
    }


}
