/*
 * Fills a string combo box with the speech recognizers that System.Speech reports as installed, so
 * the speech to text config can store the one chosen.
 */
using System.Linq.Expressions;
using System.Collections.Generic;
using Ozeki.Media;
using TTS = Ozeki.Media.TextToSpeech;
using System.Speech.Recognition;

namespace Ozeki
{
    public class OzGPC_ComboBox_SpeechRecognizer : OzGPC_ComboBox<string>
    {
        #region ctor...

        public OzGPC_ComboBox_SpeechRecognizer()
        {
        }
        public OzGPC_ComboBox_SpeechRecognizer(string name, string nullOptionName = null) : base(name, nullOptionName)
        {

        }

        #endregion

        /// <inheritdoc />
        protected override void FillOptions(Expression<System.Func<string, bool>> filter = null)
        {
            foreach (var item in GetOptions())
            {
                AddOption(item);
            }
        }

        /// <summary>
        /// Gets the installed recognizer ids.
        /// </summary>
        private List<OzGPC_Option> GetOptions()
        {
            List<OzGPC_Option> list = new List<OzGPC_Option>();
            var items = SpeechRecognitionEngine.InstalledRecognizers();
            if (items == null)
                return list;

            // Each option is built from the recognizer culture's native name and the recognizer
            // name. With no recognizers installed, the list stays empty and the box gets no
            // options.
            foreach (System.Speech.Recognition.RecognizerInfo item in items)
                list.Add(new OzGPC_Option(item.Culture.NativeName, item.Name, false));

            return list;
        }
    }
}
