/*
 * Browser-side tray control of the speech-to-text connection. It builds a grammar from the
 * connection's base list plus any extra words sent through OnGrammarChanged, joins it with " | "
 * and passes it, escaped, to the page's InitSpeechRecognition script. That init call is set as
 * OnLoad in the constructor and on every page render, and is re-run in all open browsers when the
 * grammar changes or the connection connects. The browser posts back "SpeechResult" actions with a
 * word and a confidence, which are normalised and handed to the connection's WordRecognized with
 * the user and session. Dispose unhooks the grammar event and drops both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_SpeechToText_Web : OzGPC_ConnectionTrayIcon
    {
        /// <summary>
        /// Base grammar from the connection, re-read on each connect.
        /// </summary>
        private List<string> _grammar;
        /// <summary>
        /// Extra words from the last OnGrammarChanged event; each event replaces the list instead
        /// of adding to it.
        /// </summary>
        private List<string> _additionalGrammar;

        //print the events flowing between the JavaScript code and the OC
        private static readonly bool LogJSEvents = false;

        protected OzC_SpeechToText_Web SpeechToText
        {
            get { return Connection as OzC_SpeechToText_Web; }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("SpeechToTextWeb.css"));
            headElements.Add(new OzHtmlHead_Script("SpeechToTextWeb.js"));
            return headElements;
        }

        public OzGPC_SpeechToText_Web(OzC_SpeechToText_Web speechToText)
            : base(speechToText)
        {
            // The subscription keeps this control reachable from the connection until Dispose
            // removes it.
            this.SpeechToText.OnGrammarChanged += Connection_OnGrammarChanged;
            _grammar = this.SpeechToText.GetGrammar();
            _additionalGrammar = new List<string>();
           
            OnLoad = GetInitString();
        }
      
        private void Connection_OnGrammarChanged(object sender, OzEventArgs<List<string>> e)
        {
            _additionalGrammar = e.Item;
            ExecuteInAllBrowsers(GetInitString());
        }

        private string GetInitString()
        {
            string grammarString = string.Join(" | ", GetGrammar());
            // bool.ToString gives "True" or "False", so the script receives the flag as one of
            // those strings.
            return "InitSpeechRecognition('" + ID + "', '" + LogJSEvents.ToString() + "', '" + EscapeJSString(grammarString) + "');";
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

        private List<string> GetGrammar()
        {
            List<string> allGrammar = new List<string>();

            // Either list may be null, e.g. after Dispose, and is then skipped.
            if (_grammar != null)
            {
                allGrammar.AddRange(_grammar);
            }

            if (_additionalGrammar != null)
            {
                allGrammar.AddRange(_additionalGrammar);
            }

            // Duplicates are removed first, then each entry is trimmed and lowercased.
            allGrammar = allGrammar.Distinct().Select(x => x.Trim().ToLowerInvariant()).ToList();

            return allGrammar;
        }

        protected override void Connection_OnConnectionStateChanged(object sender, OzConnEventArgs e)
        {
            // Base handling runs first; the grammar is re-read and pushed only on a change to
            // Connected.
            base.Connection_OnConnectionStateChanged(sender, e);
            bool isConnected = e.ConnHandler.ConnectionState.Get == OzCS.Connected;

            if (isConnected)
            {
                _grammar = SpeechToText.GetGrammar();
                ExecuteInAllBrowsers(GetInitString());
            }
        }

        protected override OzGPC CreateIcon()
        {
            // The container class goes on this control, the mic class on the returned inner
            // element.
            AddClass("SpeechToTextWebContainer");
            OzGPC spanImage = new OzGPC_Container();
            spanImage.AddClass("SpeechToTextWebMic");

            return spanImage;
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // Rebuilt on each render so a newly opened page gets the current grammar.
            OnLoad = GetInitString();
            base.IndexB(requestParams);
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Results are dropped unless the control is bound to a connected OzC_SpeechToText_Web.
            if (SpeechToText == null)
            {
                return;
            }

            if (SpeechToText.ConnectionState != OzCS.Connected)
            {
                return;
            }

            string clientAction;

            var REQUEST_PARAM_LIST = request.RequestParamList;
            string userName = request.Session.UserID;
            string sessionID = request.Session.ID;

            if (!REQUEST_PARAM_LIST.TryGetValue("ca", out clientAction))
            {
                return;
            }

            if (clientAction != "SpeechResult")
            {
                return;
            }

            string word;
            string confidenceStr;

            // A result missing either the word or the confidence is ignored.
            if (!REQUEST_PARAM_LIST.TryGetValue("word", out word))
            {
                return;
            }

            if (!REQUEST_PARAM_LIST.TryGetValue("confidence", out confidenceStr))
            {
                return;
            }

            // Normalised the same way as the grammar entries, so the word can be compared with
            // them.
            word = word.ToLowerInvariant().Trim();
            // Parsed in the invariant culture, independent of the server culture.
            double conf = CyneTraStrings.ToDoubleInvariant(confidenceStr);

            SpeechToText.WordRecognized(word, conf, userName, sessionID);
        }

        public override void Dispose()
        {
            // Checked again under SYNC so two concurrent calls cannot both run the cleanup.
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                // Detach event handlers
                if (SpeechToText != null)
                {
                    SpeechToText.OnGrammarChanged -= Connection_OnGrammarChanged;
                }

                // Clean Up Resources
                if (_grammar != null)
                {
                    _grammar.Clear();
                    _grammar = null;
                }
                if (_additionalGrammar != null)
                {
                    _additionalGrammar.Clear();
                    _additionalGrammar = null;
                }
                base.Dispose();
            }
        }
    }
}
