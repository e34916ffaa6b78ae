/*
 * Combo box for choosing a browser text-to-speech voice, filled from the voices the browser itself
 * reports. On load it calls InitLanguageSelector with its ID; the script posts a "VoiceList"
 * action with the voices as JSON. The first non-empty list rebuilds the options sorted by name and
 * keeps the current selection. Later lists are ignored once the options are set.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_ComboTextToSpeech_Web_Language : OzGPC_ComboBox<OzTextToSpeech_Web_Voice>
    {
        /// <summary>
        /// Set once the options are filled; it makes later VoiceList posts return early.
        /// </summary>
        private bool _optionsSet;

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_Script("TextToSpeechWeb.js"));
            return headElements;
        }

        public OzGPC_ComboTextToSpeech_Web_Language()
        {
            Init();
        }

        public OzGPC_ComboTextToSpeech_Web_Language(string name, string nullOptionName = null)
            : base(name, nullOptionName)
        {
            Init();
        }

        private void Init()
        {
            // Appended to any existing OnLoad script rather than replacing it.
            OnLoad += " InitLanguageSelector('" + ID + "');";
            _optionsSet = false;
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string clientAction;

            if (request.RequestParamList.TryGetValue("ca", out clientAction))
            {
                if (clientAction == "VoiceList")
                {
                    // A VoiceList post after the options are set returns here without reaching
                    // base handling.
                    if (_optionsSet)
                    {
                        return;
                    }

                    string voiceDataStr;
                    if (request.RequestParamList.TryGetValue("voiceData", out voiceDataStr))
                    {
                        var voices = OzSerialize.DeserializeJSON<List<OzTextToSpeech_Web_Voice>>(voiceDataStr);

                        // An unparsable or empty list leaves the current options in place and also
                        // skips base handling.
                        if (voices == null || voices.Count == 0)
                        {
                            return;
                        }

                        FillVoiceOptions(voices);
                    }
                }
            }

            // Reached by all other actions, and by a VoiceList post whose voices were filled or
            // whose voiceData was missing.
            base.OnClientActionReceived(request);
        }

        private void FillVoiceOptions(List<OzTextToSpeech_Web_Voice> voices)
        {
            // The current value is read before Clear so the matching voice can be reselected.
            OzTextToSpeech_Web_Voice value = Value;
            Clear();

            // Sorted by name, so the browser's own order is not kept.
            voices = voices.OrderBy(x => x.VoiceName).ToList();
            foreach (OzTextToSpeech_Web_Voice v in voices)
            {
                bool isSelected = false;
                string optionText = v.VoiceName + " (" + v.Language + ")";
                string optionValue = v.VoiceName;
                // Selection uses Equals on both name and language, so a voice with the same name
                // but another language is not selected.
                if (value != null && value.Equals(v))
                {
                    isSelected = true;
                }

                OzGPC_Option gpc = new OzGPC_Option(optionText, optionValue, isSelected);
                gpc.Object = v;

                AddOption(gpc);
            }

            _optionsSet = true;
            Refresh();
        }
    }
}
