// Stand-in for the absent media SDK: the audio and MPEG-4 log sources. Their own message texts are
// not known, so they register nothing; codes they would have named log as unregistered codes.
namespace Ozeki.Media
{
    public static class AudioLogSource
    {
        public static void RegisterLogCodes()
        {
        }
    }

    public static class MPEG4LogSource
    {
        public static void RegisterLogCodes()
        {
        }
    }
}
