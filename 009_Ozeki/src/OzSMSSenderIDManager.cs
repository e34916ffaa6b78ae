/*
 * Keeps one sender ID store per user ID, each persisted to files under a path built from that ID,
 * and returns the same manager for every later request with that ID.
 */
using System.Collections.Generic;



namespace Ozeki
{
    public class OzSMSSenderIDManager : OzItemManager<OzSMSSenderID>
    {
        private static Dictionary<string, OzSMSSenderIDManager> _managers;


        public static OzSMSSenderIDManager FindOrCreateSenderIDManager(string userId)
        {
            if (_managers == null)
            {
                _managers = new Dictionary<string, OzSMSSenderIDManager>();
            }

            lock (_managers)
            {
                var key = userId;

                if (_managers.ContainsKey(key))
                {
                    return _managers[key];
                }

                var result = new OzSMSSenderIDManager(userId);
                _managers.Add(key, result);

                return result;
            }
        }


        /// <summary>
        /// The user ID passes through ToFileName before it becomes a path segment, while the
        /// dictionary key is the raw ID.
        /// </summary>
        private OzSMSSenderIDManager(string UserID)
        {
            var userIdFile = CyneTraStrings.ToFileName(UserID);
            var FileConfig = CreatePersistanceFileConfig(new string[] { "AppData", "SMSManager", "User", userIdFile, "SenderIDs", "SenderID_", });
            MakePersistent(FileConfig);
        }
    }
}
