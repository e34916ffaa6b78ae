/*
 * Browser-side tray control of the text-to-speech connection. It remembers the user and HTTP
 * session of the page it renders on, and listens for the connection's OnSpeechStart. Each control
 * decides on its own whether the event targets its user and session, and if so runs
 * SpeakTextInBrowser in that session or in one tab of it. When the browser posts "SpeechEnd" with
 * the text and elapsed time, it reports back through CallOnSpeechEnded with its user ID and the
 * request's session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_TextToSpeech_Web : OzGPC_ConnectionTrayIcon
    {
        /// <summary>
        /// Set in IndexB from the rendering request; null until the page has been rendered.
        /// </summary>
        private string _userID;
        private string _sessionID;
        private List<string> _sessionIDs;

        protected OzC_TextToSpeech_Web TextToSpeech
        {
            get { return Connection as OzC_TextToSpeech_Web; }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_Script("TextToSpeechWeb.js"));
            return headElements;
        }

        public OzGPC_TextToSpeech_Web(OzC_TextToSpeech_Web textToSpeech)
            : base(textToSpeech)
        {
            OnLoad = "InitSpeechSynthesis()";
            // The handler stays subscribed until Dispose, and it runs for every speech the
            // connection starts.
            this.TextToSpeech.OnSpeechStart += TextToSpeech_OnSpeechStart;
        }

        private void TextToSpeech_OnSpeechStart(object sender, OzSpeechStartedArgs e)
        {
            // no HTTP session for this GPC
            if (_sessionID == null)
            {
                return;
            }

            //if speech event does not target this GPC
            if (!string.IsNullOrEmpty(e.ToConnection))
            {
                // ToConnection is a semicolon-separated user list; empty entries from stray
                // separators are removed, e.g. "alice;;bob;" gives alice and bob.
                List<string> cons = e.ToConnection.Split(';').ToList();
                cons.RemoveAll(x => string.IsNullOrEmpty(x));
                if (!cons.Contains(_userID))
                {
                    return;
                }
            }
            
            // The rate is formatted in the invariant culture before going into the script.
            string speed = CyneTraStrings.FromDoubleInvariant(e.Speed);

            // Every value is escaped because it is placed inside a single-quoted JavaScript
            // string.
            string js = "SpeakTextInBrowser('" + ID + "', '" + EscapeJSString(e.Voice == null ? "" : e.Voice.VoiceName) + "', '" + EscapeJSString(e.Text) + "', '" + EscapeJSString(speed) + "');";

            // Without an address, the speech goes to this page's own session; the shared args are
            // left as they are, so every other page's control does the same.
            string toAddress = e.ToAddress;
            if (string.IsNullOrEmpty(toAddress))
            {
                toAddress = _sessionID;
            }

            string sessionID = null;
            string tabID = null;

            // An address has the form session or session;tab and is split at the first semicolon,
            // e.g. "s1;t7" gives session "s1" and tab "t7", while "s1" gives the whole session.
            if (toAddress.Contains(";"))
            {
                int index = toAddress.IndexOf(";");
                sessionID = toAddress.Substring(0, index);
                tabID = toAddress.Substring(index + 1);
            }
            else
            {
                sessionID = toAddress;
            }

            // Only the control rendered in the addressed session speaks; other controls return
            // here.
            if (sessionID != _sessionID)
            {
                return;
            }

            // The session may have ended since the page was rendered, in which case nothing runs.
            OzHttpSession session = OzHttpSessionManager.Instance.FindItem(sessionID);
            if (session == null)
            {
                return;
            }

            // With no tab, the script runs in the session's pages; with a tab, only in that tab.
            if (string.IsNullOrEmpty(tabID))
            {
                session.Execute(js);
            }
            else
            {
                session.ExecuteInBrowserTab(tabID, js);
            }
        }

        private static string EscapeJSString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        protected override OzGPC CreateIcon()
        {
            OzGPC spanImage = new OzGPC_Image("Speech_to_Text.svg");
            spanImage.CSS.Box.Width = "29px";
            spanImage.CSS.Box.Height = "29px";
            spanImage.CSSUpdate();
            return spanImage;
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (TextToSpeech == null)
            {
                return;
            }

            string clientAction;

            var REQUEST_PARAM_LIST = request.RequestParamList;
            string sessionID = request.Session.ID;

            if (!REQUEST_PARAM_LIST.TryGetValue("ca", out clientAction))
            {
                return;
            }

            // Only SpeechEnd actions that carry both text and elapsed reach the connection;
            // anything else is ignored.
            if (clientAction != "SpeechEnd")
            {
                return;
            }

            string text;
            string elapsedStr;

            if (!REQUEST_PARAM_LIST.TryGetValue("text", out text))
            {
                return;
            }

            if (!REQUEST_PARAM_LIST.TryGetValue("elapsed", out elapsedStr))
            {
                return;
            }

            double elapsed = CyneTraStrings.ToDoubleInvariant(elapsedStr);

            // The user ID comes from the render, the session from the current request;
            // CallOnSpeechEnded uses them to send the "Complete" reply.
            TextToSpeech.CallOnSpeechEnded(text, elapsed, _userID, sessionID);
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // Captured before base rendering so speech events arriving during or after the render
            // can be matched to this page.
            _userID = requestParams.Session.UserID;
            _sessionID = requestParams.Session.ID;
            base.IndexB(requestParams);
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                // Checked again under SYNC so only one caller unsubscribes and disposes.
                if (IsDisposed)
                {
                    return;
                }

                // Detach event handlers
                if (TextToSpeech != null)
                {
                    TextToSpeech.OnSpeechStart -= TextToSpeech_OnSpeechStart;
                }
             
                base.Dispose();
            }
        }
    }
}
