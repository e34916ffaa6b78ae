using Ozeki.Ext.PHP;

namespace Ozeki
{
    public class Loader_ChatServer : OzLoader
    {
        // The connection types (from parts that may be absent) whose connections count as chat
        // users in the Chat Server's user list; null when the part is not loaded.
        public static Type tChatMailIMAP { get { return OzReflection.FindTypeByNameCached("OzC_ChatMail_IMAP"); } }
        public static Type tChatMailPOP3 { get { return OzReflection.FindTypeByNameCached("OzC_ChatMail_POP3"); } }
        public static Type tChatMailGmail { get { return OzReflection.FindTypeByNameCached("OzC_ChatMail_Gmail"); } }
        public static Type tDatabaseMessaging { get { return OzReflection.FindTypeByNameCached("OzC_DatabaseMessaging"); } }
        public static Type tHttpUser { get { return OzReflection.FindTypeByNameCached("OzC_HttpUser"); } }

        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {

        }

        public override void CreateApps(object context)
        {
            OzAppChatServer.Instance.CanInstallOnDesktop = true;
            // Desktop and Start menu flags and the subfolder are set before the install call, so
            // they are in place when the application is installed.
            OzAppChatServer.Instance.CanInstallInStartMenu = true;
            OzAppChatServer.Instance.StartmenuSubfolder = "Chat";

            // install application once (if not installed already)
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppChatServer.Instance);
        }
    }
}
