/*
 * Pairs a playback object with the file or resource name it plays, so the music-on-hold code can
 * tell which sound it streams.
 */
using System.Collections.Concurrent;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    public class OzMusicPlayerEntry
    {
        public AudioStreamPlayback Player;
        public string FileName;

        public OzMusicPlayerEntry(string fileName, AudioStreamPlayback player)
        {
            this.FileName = fileName;
            this.Player = player;
        }
    }
}
