/*
 * A single shared manager for exported address book records. On first use it registers itself as
 * the default manager for the type, enforces unique names, persists items with the Address Book
 * app and makes sure the Exported directory exists under the data directory. CreateFilePath builds
 * timestamped file names inside that directory.
 */
namespace Ozeki
{
    using System;
    using System.IO;

    public class OzExportedAddressbookManager : OzItemManager<OzExportedAddressbook>
    {
        private static readonly object _sync = new object();
        private static OzExportedAddressbookManager _instance;

        #region OzAttributeProperties


        public string ExportDir { get; private set; }

        #endregion

        public static OzExportedAddressbookManager Instance
        {
            get
            {
              
                if (_instance == null)
                {
                    lock (_sync)
                    {

                        if (_instance == null)
                        {

                            _instance = new OzExportedAddressbookManager();
                        }
                    }
                }
                return _instance;
            }
        }
        private OzExportedAddressbookManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzExportedAddressbook), this);
            this.AddConstraint_UniqueName();
            this.MakePersistent(OzAppAddressBook.Instance);


            this.ExportDir = Path.Combine(ZenbeNex.DataDir, "Exported");
            ZenbeNex.CreateDirIfNe(this.ExportDir);
        }
        /// <summary>
        /// An empty override, so whatever the base does when loading completes does not run for
        /// this manager.
        /// </summary>
        protected override void CallOnLoadCompleted()
        {
        }

        /// <summary>
        /// Joins the name, current time and the format's nice name in lower case. For example, a
        /// format named "CSV" gives "Friends_&lt;time&gt;.csv". Instance is this same object, since
        /// the constructor is private.
        /// </summary>
        public string CreateFilePath(string filename, OzExportImportTypes format)
        {
            var name = filename + "_" + OzDateTime.NowStringAsFileName + "." + OzA_NiceTypeName.Get(format).ToLower();
            return Path.Combine(Instance.ExportDir, name);
        }
    }
}
