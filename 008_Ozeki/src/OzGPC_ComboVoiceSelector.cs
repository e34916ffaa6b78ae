using Ozeki.Media;
using System.Collections.Generic;
using System.Linq.Expressions;
using Ozeki.Core;

namespace Ozeki
{
    /// <summary>
    /// ComboBox for voice selection
    /// </summary>
    public class OzGPC_ComboVoiceSelector : OzGPC_ComboBox<VoiceInfo>
    {
        public List<VoiceInfo> VoiceList;

        public OzGPC_ComboVoiceSelector()
        {
            VoiceList = new List<VoiceInfo>();
        }

        /// <summary>
        /// After the base handles a change, the selected index is mapped back to a voice.
        /// </summary>
        protected override void CallOnInputValueChange(OzAjaxUpdateArgs e)
        {
            base.CallOnInputValueChange(e);
            setValueSelectedIndex();
        }


        private void VoiceSelector_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<VoiceInfo> e)
        {
            setValueSelectedIndex();
        }

        /// <summary>
        /// Set Value method for the GPC behind the scenes
        /// </summary>
        /// <param name="value"></param>
        public override void SetValue(object value)
        {
            base.SetValue(value);
            VoiceInfo info = value as VoiceInfo;

            if (info is null)
            {
                return;
            }

            OzGPC_Option opt = Options.Find(x =>
            {
                VoiceInfo infoX = x.Object as VoiceInfo;
                return infoX != null && infoX.Language == info.Language && infoX.Name == info.Name;
            });

            if (opt is null)
            {
                return;
            }

            SelectedIndex = Options.FindIndex(x =>
            {
                return x == opt;
            });
        }

        /// <summary>
        /// Set voiceInfo to the internal value if the combobox value changed. 
        /// </summary>
        void setValueSelectedIndex()
        {
            // SelectedIndex is shifted by one before indexing VoiceList, since the options list
            // starts with the null option, so the index and the list are one apart.
            if (VoiceList.Count > 0 && SelectedIndex >= 0 && SelectedIndex <= VoiceList.Count)
            {
                this.Value = SelectedIndex > 0 ? VoiceList[SelectedIndex - 1] : null;
            }
        }

        protected override void FillOptions(Expression<System.Func<VoiceInfo, bool>> filter = null)
        {
            foreach (var item in DefaultOptions())
            {
                AddOption(item);
            }
        }

        /// <summary>
        /// Fills the options of the comboBox with default values
        /// </summary>
        /// <returns></returns>
        List<OzGPC_Option> DefaultOptions()
        {
            NullOptionName = "Please select a language";
            AddNullOption();

            // A fresh factory call per combo lists the voices of the engine created for it.
            var txtSpeach = SpeechFactory.CreateTextToSpeech();
            VoiceList = txtSpeach.GetAvailableVoices();
            List<OzGPC_Option> options = new List<OzGPC_Option>();
            foreach (var item in VoiceList)
            {
                options.Add(CreateOption(item, item.Name + " (" + item.Language + ")"));
            }

            return options;
        }

        /// <summary>
        /// Helper method to create an GPC option 
        /// </summary>
        /// <param name="value">the option value</param>
        /// <param name="label">the option label</param>
        /// <returns></returns>
        OzGPC_Option CreateOption(VoiceInfo value, string label)
        {
            // The option value is the voice's hash code, matching ConvertValueToString so values
            // map back to options.
            return new OzGPC_Option(label, value.GetHashCode().ToString(), false)
            {
                Object = value
            };
        }

        /// <summary>
        /// Converts the voice to its option value string.
        /// </summary>
        /// <param name="value"></param>
        protected override string ConvertValueToString(VoiceInfo value)
        {
            return value.GetHashCode().ToString();
        }


        public int GetIndex(Ozeki.Media.VoiceInfo voice)
        {
            foreach (var item in VoiceList)
            {
                // Voices match on name and language together, not on reference.
                if (item.Name == voice.Name && item.Language == voice.Language)
                {
                    return VoiceList.IndexOf(item) + 1;
                }
            }
            // Not found yields 0, the null option.
            return 0;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (VoiceList!=null)
                {
                    VoiceList.Clear();
                }
                // Nulled after clearing, so setValueSelectedIndex must not run after disposal.
                VoiceList = null;

                base.Dispose();
            }
        }
    }
}
