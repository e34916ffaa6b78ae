/*
 * Holds downloaded MP3 speech for the whole process, keyed by the exact text and shared by all
 * GoogleTTS instances. Entries stay until Clear. TryAdd keeps the first entry for a text and
 * returns false for any later one.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.Media
{
    static class TextToSpeech_GoogleAPI_Cache
    {
        static ConcurrentDictionary<string, byte[]> cachedSpeeches;

        static TextToSpeech_GoogleAPI_Cache()
        {
            cachedSpeeches = new ConcurrentDictionary<string, byte[]>();
        }

        public static bool TryAdd(string text, byte[] mp3format)
        {
            return cachedSpeeches.TryAdd(text, mp3format);
        }

        public static bool TryGet(string text, out byte[] mp3format)
        {
            return cachedSpeeches.TryGetValue(text, out mp3format);
        }

        public static void Clear()
        {
            cachedSpeeches.Clear();
        }
    }
}
