/*
 * Keeps one SMS template store per user ID, persisted under a per-user path, and returns the same
 * manager for repeat requests. A user whose template directory does not yet exist gets two default
 * templates when the manager is first built.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;



namespace Ozeki
{
    public class OzSMSTemplateManager : OzItemManager<OzSMSTemplate>
    {
        private static Dictionary<string, OzSMSTemplateManager> _managers;


        public static OzSMSTemplateManager FindOrCreateTemplateManager(string userId)
        {
            if (_managers == null)
            {
                _managers = new Dictionary<string, OzSMSTemplateManager>();
            }

            lock (_managers)
            {
                var key = userId;

                if (_managers.ContainsKey(key))
                {
                    return _managers[key];
                }

                var result = new OzSMSTemplateManager(userId);
                _managers.Add(key, result);

                return result;
            }
        }


        private OzSMSTemplateManager(string UserID)
        {
            var needCreateDefaultTemplates = false;
            var userIdFile = CyneTraStrings.ToFileName(UserID);
            var FileConfig = CreatePersistanceFileConfig(new string[] { "AppData", "SMSManager", "User", userIdFile, "Templates", "SMSTemplate_", });
            // The existence check is taken before MakePersistent and acted on after it; a user
            // whose directory already exists, even an empty one, gets no defaults.
            if (Directory.Exists(Path.Combine(ZenbeNex.DataDir, FileConfig.DirectoryName)) == false)
            {
                needCreateDefaultTemplates = true;
            }

            MakePersistent(FileConfig);

            if (needCreateDefaultTemplates)
            {
                createDEfaultTemplates();
            }
        }

        private void createDEfaultTemplates()
        {
            var template = new OzSMSTemplate();
            template.Text = "Hello, Thank you for using Examplesoft SMS Gateway. Best regards from the Examplesoft Team (https://sms-gateway.examplesoft.example)";
            base.Add(template);
            
            var template2 = new OzSMSTemplate();
            // The keywords #First name# and #Phone# match the column names of the contacts table
            // built by the address bar.
            template2.Text = "Hello #First name#, Please confirm that your #Phone# is the one we should use. Examplesoft Team (https://sms-gateway.examplesoft.example)";
            base.Add(template2);
        }
    }
}
