using Newtonsoft.Json;

namespace Ozeki
{
    /// <summary>
    /// A program that opens files of an extension (a desktop program or a store app), as
    /// OzMediaPlayer finds it in the registry. The desktop client lists these for a file by their
    /// JSON and opens the file with the one the user picks by its AppId.
    /// </summary>
    [System.Serializable]
    public abstract class OzMediaPlayerItem
    {
        /// <summary>
        /// The name the program shows of itself, e.g. Windows Photo Viewer.
        /// </summary>
        public readonly string FriendlyName;

        /// <summary>
        /// Identifies the program among the players found.
        /// </summary>
        public abstract string AppId { get; }

        protected OzMediaPlayerItem(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// Opens the file with the program and returns the id of the process that shows it.
        /// </summary>
        public abstract int Open(string filePath);

        public string ToJson()
        {
            return JsonConvert.SerializeObject(new { AppId, FriendlyName });
        }
    }
}
