using Ozeki.Media;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Data object of the TTS features.
    /// </summary>
    [DataContract(Name = "OzTextToSpeechDetails", Namespace = "Ozeki")]
    public class OzTextToSpeechDetails
    {
        /// <summary>
        /// The absolute path of the generated wav file.
        /// </summary>
        [DataMember]
        public string AbsolutePath { get; set; }

        /// <summary>
        /// The chosen voice
        /// </summary>
        [DataMember]
        public VoiceInfo Voice { get; set; }

        /// <summary>
        /// The TTS text
        /// </summary>
        [DataMember]
        public string Text { get; set; }


        public override string ToString()
        {
            // The path is the display text, so details without a generated file show as null.
            return AbsolutePath;
        }
    }
}
