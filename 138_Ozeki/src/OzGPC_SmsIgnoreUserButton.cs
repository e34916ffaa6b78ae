/*
 * A button that blocks a message's sender. A click adds the sender to the ignore list, as an IP
 * address when From parses as one and as a phone number otherwise. It then shows whether the entry
 * was added or was already there, in an alert in every open browser.
 */
namespace Ozeki
{
    public class OzGPC_SmsIgnoreUserButton : OzGPC_Button
    {
        OzWallSmsMessage _sms;
        public OzGPC_SmsIgnoreUserButton(OzWallSmsMessage sms) : base("Block sender")
        {
            _sms = sms;
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            var logMessage = string.Empty;
            var ip = System.Net.IPAddress.Any;
            // The out parameter overwrites the IPAddress.Any start value whenever parsing
            // succeeds.
            if (System.Net.IPAddress.TryParse(_sms.From, out ip))
            {
                var ipAddress = new OzIpAddress(ip);
                var success = OzIgnoreListManager.Instance.AddToIgnoreList(ipAddress);
                logMessage = ipAddress + (success ? " successfully added to ignore list." : " not added to ignore list, because it was already added.");
            }
            else
            {
                var phoneNumber = _sms.From;
                var success = OzIgnoreListManager.Instance.AddToIgnoreList(phoneNumber);
                logMessage = phoneNumber + (success ? " successfully added to ignore list." : " not added to ignore list, because it was already added.");
            }
            this.ExecuteInAllBrowsers("alert('" + EscapeForScript(logMessage) + "', 'Information');");
            return base.CallOnClick(e);
        }

        /// <summary>
        /// Backslashes are escaped first, so the ones added for quotes and line breaks are not
        /// doubled. "&lt;" is written as \x3C so the text cannot close a script element.
        /// </summary>
        static string EscapeForScript(string text)
        {
            if (text == null) { return string.Empty; }
            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3C");
        }
    }
}
