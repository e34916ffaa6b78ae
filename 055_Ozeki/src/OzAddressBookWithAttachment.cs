/*
 * Keeps an address book's contacts in step with an uploaded file. A subclass names the file
 * extension, and the import provider for that format is created once. A finished import replaces
 * the book's contents. Import runs on an explicit refresh with success reporting, and silently
 * when the item is added or updated. Deleting the item removes the uploaded file. The provider is
 * hooked up in Init, from the constructor and after deserialization, and is unhooked and dropped
 * in SafeDispose, after which Import does nothing.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.IO;

    [DataContract(Name = "OzAddressBookWithAttachment", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Import")]
    [OzA_Icon("OzAddressBook_Import.svg", Mini16x16 = "OzAddressBook_Import.svg")]
    public class OzAddressBookWithAttachment : OzAddressBook, IOzUpdateNotification
    {
        /// <summary>
        /// Shared by Import and both completion handlers. It is null when no provider exists for
        /// the format, or after disposal.
        /// </summary>
        private OzExportImport<OzContact> _import;

        #region OzAttribute properties

        /// <summary>
        /// File name relative to the data directory. Import acts on it only when it ends with the
        /// subclass's extension.
        /// </summary>
        [DataMember]
        public virtual string Upload { get; set; }


        [OzA_NiceTypeName("Name")]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        [OzA_Form("Name", Type = typeof(OzGPC_TextBox), Label = "Address book name", GroupBox = "Identification", TabPage = "File upload", Description = "Please provide a unique name for this address book")]
        [OzA_List("Addressbook name")]
        [OzA_ComboOption]
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }



        [OzA_Form("HelpLink", Label = "Template file", Type=typeof(OzGPC_Hyperlink), GroupBox = "Identification")]
        public string HelpLink { get { return this.GetHelpLink(); } }

        [OzA_Form("Help", Type = typeof(OzGPC_Container), Label = "", LabelPosition = OzA.LabelPosition.None, Order = 1001, CSSStyle = "width: 100%; max-width:407px;", TabPage = "Help", HideIfEmpty = true)]
        public OzGPC Help { get { return GetHelpGPC(); } }
        #endregion
        /// <summary>
        /// Turns the extension into a provider format name. For example, an override returning
        /// ".xlsx" gives "XLSX".
        /// </summary>
        private string GetFormat()
        {
           return  this.GetExtension().Replace(".", "").ToUpper();
        }

        #region Virtual Methods to Override

        protected override void Refreshing()
        {
            Import(true);
        }

        /// <summary>
        /// Starts an import only when a provider exists, Upload is set, Upload has the expected
        /// extension and its path stays inside the data directory. Otherwise it returns without
        /// reporting anything. Results arrive later through the provider's events.
        /// </summary>
        public  void Import(bool raiseEvent)
        {

            if (_import == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.Upload) && this.Upload.EndsWith(this.GetExtension()))
            {
                var path = GetUploadPath();
                if (path == null)
                {
                    return;
                }
               
                // RaiseEvent is set before Import is called, so the completion handler reads it
                // however soon the import finishes.
                _import.RaiseEvent = raiseEvent;
                _import.Import(path);
            }
         
        }

        /// <summary>
        /// Resolves Upload against the data directory, or the working directory when DataDir is
        /// empty, and returns null if the normalised path leaves it. With base "/data", "a.csv"
        /// gives "/data/a.csv", while "../a.csv" becomes "/a.csv" and is rejected. The trailing
        /// separator on the prefix also rejects "/data2/a.csv".
        /// </summary>
        private string GetUploadPath()
        {
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(ZenbeNex.DataDir) ? "." : ZenbeNex.DataDir);
            var path = Path.GetFullPath(Path.Combine(baseDir, this.Upload));
            var prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return path;
        }

        protected OzExportImport<OzContact> GetImportInstance()
        {
            var format = GetFormat();
           return OzExportImportProviderFactory.Instance.CreateProvider<OzContact>(format);
        }
        #endregion

        protected virtual string GetExtension() { return null; }
        protected virtual string GetHelpLink() { return null; }

        public OzAddressBookWithAttachment()
        {
           Init();
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            Init();
        }

        /// <summary>
        /// The null check makes a repeated call a no-op. When called from the constructor, the
        /// subclass's GetExtension override runs before the subclass constructor body. It runs
        /// again after deserialization because the unserialized field can be left unset.
        /// </summary>
        private void Init()
        {
            if (_import == null)
            {
                _import = GetImportInstance();
                if (_import == null)
                {
                    return;
                }
               
                _import.OnAllItemImported += _import_OnAllItemImported;
                _import.OnExceptionOccurred += _import_OnExceptionOccurred;
            }
        }


        /// <summary>
        /// An empty result leaves the current contacts untouched. Otherwise all contacts are
        /// replaced and the contacts list is reported as changed. Success is reported only for
        /// imports started with raiseEvent true, as Refreshing does.
        /// </summary>
        private void _import_OnAllItemImported(object sender, OzEventArgs<List<OzContact>> e)
        {
            var items = e.Item;

            if (items.Count == 0)
            {
                return;
            }
            this.Clear();
            this.Add(items);
            CallOnPropertyChanged(ListName_Contacts);

            if (_import.RaiseEvent)
            {
                CallOnRefreshSuccess("Refresh Succeed.");
            }
        }

        private void _import_OnExceptionOccurred(object sender, OzEventArgs<Exception> e)
        {
            CallOnRefreshFailed("Refresh failed.");
        }

        /// <summary>
        /// Added and Updated re-import without raising refresh events. Deleted removes the uploaded
        /// file, using the same path check as Import. The method returns true for every event type.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            base.HandleOnUpdated(type);

            if(type == OzUpdateEventType.Added || type == OzUpdateEventType.Updated)
            {
                Import(false);
            }
            else if(type == OzUpdateEventType.Deleted)
            {
                if (!string.IsNullOrEmpty(this.Upload))
                {
                    var path = GetUploadPath();
                    if (path != null)
                    {
                        ZenbeNex.DeleteFile(path);
                    }
                }
            }

             return true;
        }

        public override bool IsRefreshable
        {
            get
            {
                return true;
            }
        }


        protected override void SafeDispose()
        {
            ImportDispose();
            base.SafeDispose();
        }

        /// <summary>
        /// Handlers are detached before the provider is disposed. The field is then cleared so
        /// later Import calls return at once.
        /// </summary>
        private void ImportDispose()
        {
            if (_import == null)
            {
                return;
            }
            _import.OnAllItemImported -= _import_OnAllItemImported;
            _import.OnExceptionOccurred -= _import_OnExceptionOccurred;

            _import.Dispose();
            _import = null;
        }
    }
}
