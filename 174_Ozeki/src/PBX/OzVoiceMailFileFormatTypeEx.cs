/*
 * Maps voicemail formats to file extensions without a leading dot, e.g. MP3 to "mp3". Other values
 * give an empty string.
 */
namespace Ozeki.PBX
{

    public static class OzVoiceMailFileFormatTypeEx
    {
        public static string ToFileExtension(this OzVoiceMailFileFormatType type)
        {
            switch(type)
            {
                case OzVoiceMailFileFormatType.MP3: return "mp3";
                case OzVoiceMailFileFormatType.WAV: return "wav";
            }

            return string.Empty;
        }
    }
}
