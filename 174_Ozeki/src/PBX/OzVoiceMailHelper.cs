/*
 * Builds per-user voicemail paths under the Voicemails folder of ZenbeNex.DataDir. For user "100"
 * these are Voicemails/100 with new, old and attachments subfolders and greetingmessage.mp3. Only
 * the paths are computed; nothing is created or checked here.
 */
namespace Ozeki.PBX
{
    public class OzVoiceMailHelper
    {
        public static readonly string MessageStorageDirectory = Path.Combine(ZenbeNex.DataDir, "Voicemails");

        public static string GetVoicemailsRootDir(string username)
        {
            return Path.Combine(MessageStorageDirectory, username);
        }

        public static string GetNewVoicemailsDir(string username)
        {
            return Path.Combine(MessageStorageDirectory, username, "new");
        }

        public static string GetOldVoicemailsDir(string username)
        {
            return Path.Combine(MessageStorageDirectory, username, "old");
        }

        public static string GetAttachmentsDir(string username)
        {
            return Path.Combine(MessageStorageDirectory, username, "attachments");
        }

        public static string GetGreetingMessageFilePath(string username)
        {
            return Path.Combine(MessageStorageDirectory, username, "greetingmessage.mp3");
        }
    }
}
