using System;

namespace Ozeki
{
    /// <summary>
    /// Names of the tags used to store IMAP data on messages and folders.
    /// </summary>
    class OzImapTag
    {
        public const String UID = "Imap_Uid";
        public const String UID_MAX = "Imap_Max_Uid";
        public const String CustomTagPrefix = "Imap_Tag_Custom_";
        /// <summary>
        /// Removed from tasks that AddTask and UpdateTask store.
        /// </summary>
        public const String POS = "Imap_Position";
        public const String UID_VALIDITY = "Imap_Uid_Validity";
    }
}
