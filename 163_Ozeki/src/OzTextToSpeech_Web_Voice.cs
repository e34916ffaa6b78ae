/*
 * A browser voice, read from and written as JSON under the names "voice" and "language" used in
 * the browser's voice list. Two voices are equal only when both name and language match.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    public class OzTextToSpeech_Web_Voice
    {
        [DataMember(Name = "voice")]
        public string VoiceName { get; set; }

        [DataMember(Name = "language")]
        public string Language { get; set; }

        public override bool Equals(object obj)
        {
            OzTextToSpeech_Web_Voice v = obj as OzTextToSpeech_Web_Voice;
            if (v == null)
            {
                return false;
            }

            return v.VoiceName == this.VoiceName && v.Language == this.Language;
        }
    }
}
