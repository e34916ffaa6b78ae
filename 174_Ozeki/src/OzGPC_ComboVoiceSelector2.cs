/*
 * Fills a combo box with the text-to-speech voices the system reports and keeps the control's
 * Value in step with the chosen entry. FillOptions first adds a null option, then one option per
 * voice in VoiceList order. Because of that leading option, the selected index is one higher than
 * the voice's position in VoiceList. SetValue goes the other way: it finds the option whose voice
 * has the same language and name. Each option's string value is the voice's hash code, the same
 * string ConvertValueToString produces.
 */
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_ComboVoiceSelector2 : OzGPC_ComboBox<VoiceInfo>
    {
        public List<VoiceInfo> VoiceList;

        public OzGPC_ComboVoiceSelector2()
        {
            VoiceList = new List<VoiceInfo>();
        }

        protected override void CallOnInputValueChange(OzAjaxUpdateArgs e)
        {
            base.CallOnInputValueChange(e);
            // The base class handles the change first, and then Value is rebuilt from the new
            // SelectedIndex.
            setValueSelectedIndex();
        }

        private void VoiceSelector_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<VoiceInfo> e)
        {
            setValueSelectedIndex();
        }

        public override void SetValue(object value)
        {
            base.SetValue(value);

            VoiceInfo val = value as VoiceInfo;
            if (val == null)
            {
                return;
            }
            // The match is on Language and Name, not on reference, so a VoiceInfo that was stored
            // and loaded again still selects its option.
            OzGPC_Option opt = Options.Find(x => x.Object is VoiceInfo vi && vi.Language == val.Language && vi.Name == val.Name);
            if (null == opt)
            {
                return;
            }

            SelectedIndex = Options.FindIndex(x => x == opt);
        }

        private void setValueSelectedIndex()
        {
            // The null option is added before the voices, so the index is shifted by one.
            if (VoiceList.Count > 0 && SelectedIndex >= 0 && SelectedIndex <= VoiceList.Count)
            {
                // Example: with three voices, SelectedIndex 0 gives null and SelectedIndex 2 gives
                // VoiceList[1]. Indexes outside 0..Count leave Value unchanged.
                Value = SelectedIndex > 0 ? VoiceList[SelectedIndex - 1] : null;
            }
        }

        protected override void FillOptions(Expression<Func<VoiceInfo, bool>> filter = null)
        {
            foreach (OzGPC_Option option in DefaultOptions())
            {
                AddOption(option);
            }
        }

        private List<OzGPC_Option> DefaultOptions()
        {
            // The null option is added straight to the control rather than returned in the list,
            // which is why it always comes before the voices.
            NullOptionName = "Please select a language";
            AddNullOption();

            TextToSpeech tts = SpeechFactory.CreateTextToSpeech();
            // VoiceList is replaced on every fill, and its order sets the index mapping that
            // setValueSelectedIndex relies on.
            VoiceList = tts.GetAvailableVoices();
            List<OzGPC_Option> options = new List<OzGPC_Option>();
            foreach (VoiceInfo voice in VoiceList)
            {
                options.Add(CreateOption(voice, voice.Name + " (" + voice.Language + ")"));
            }
            return options;
        }

        private OzGPC_Option CreateOption(VoiceInfo value, string label)
        {
            // The option's value string matches ConvertValueToString for the same voice, so the
            // selected value and the option line up.
            return new OzGPC_Option(label, value.GetHashCode().ToString())
            {
                Object = value
            };
        }

        protected override string ConvertValueToString(VoiceInfo value)
        {
            return value.GetHashCode().ToString();
        }

        /// <summary>
        /// Returns a position in VoiceList without the one-slot shift of the option list. It
        /// returns 0 both for the first voice and when nothing matches by name and language.
        /// </summary>
        public int GetIndex(VoiceInfo voice)
        {
            foreach (VoiceInfo voiceInfo in VoiceList)
            {
                if (voiceInfo.Name == voice.Name && voiceInfo.Language == voice.Language)
                {
                    return VoiceList.IndexOf(voiceInfo);
                }
            }
            return 0;
        }

        public override void Dispose()
        {
            // The check runs outside the lock and again inside it, so only one caller clears the
            // list and calls base.Dispose.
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

                if (VoiceList != null)
                {
                    VoiceList.Clear();
                }

                VoiceList = null;
                base.Dispose();
            }
        }
    }
}
