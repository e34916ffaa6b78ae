/*
 * Declares an empty audio resource base and a sound set whose overrides name it General, describe
 * it and give it the icon Home.svg.
 */
namespace Ozeki
{
    public class OzAudioResource : OzFrameworkResource
    {
    }

    public class OzSoundRecources : OzAudioResource
    {
        /// <summary>
        /// These constants are bare file names with no folder prefix, and they mix .mp3 and .wav,
        /// so the extension comes from the constant itself.
        /// </summary>
        public const string Beep = "beep.mp3";
        public const string EmptyRecycleBin = "EmptyRecycleBinEffect.mp3";
        public const string SMS = "sms.mp3";
        public const string TrashIntoRecycleBin = "TrashIntoRecycleBinEffect.mp3";
        public const string BasicRing = "basic_ring.wav";
        public const string Busy = "busy.wav";
        public const string Click = "click.wav";
        public const string Ringback = "ringback.wav";
        public const string Siren_Notif = "Default_Siren_Notif.wav";
        public const string StatusHint = "StatusHintSound.wav";

        public override string GetName => "General";
        public override string GetDescription => "Standard sounds";
        public override string GetIcon => "Home.svg";
    }
}
