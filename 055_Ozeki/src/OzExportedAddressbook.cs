/*
 * Records one exported address book file, with its path, format and export time, as a managed
 * item. In lists the path renders as a download link. Deleting the item also deletes its file.
 * OzGPC_DownloadExportedAddressbook adds nothing to its base.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;

    [OzA_NiceTypeName("Exported address book")]
    [DataContract(Name = "OzExportedAddressbook", Namespace = "Ozeki")]
    public class OzExportedAddressbook : OzManagedItemWithName, IOzUpdateNotification
    {

        #region OzAttribute Properties

        [OzA_List("Name", Type = typeof(OzGPC_DownloadHyperlink))]
        [DataMember]
        public string FilePath { get; set; }

        [OzA_List("Format")]
        [DataMember]
        public  OzExportImportTypes Format { get; set; }

        [OzA_List("Date")]
        [DataMember]
        public DateTime Date { get; set; }

        #endregion

        public OzExportedAddressbook()
        {
        }

        /// <summary>
        /// Only Deleted removes the file. The method returns true for every event type.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            if(type == OzUpdateEventType.Deleted)
            {
                DeleteFile();
            }

            return true;
        }


        /// <summary>
        /// Any exception from the existence check or the delete is swallowed, so a missing or
        /// undeletable file does not stop the item's deletion.
        /// </summary>
        private void DeleteFile()
        {
            try
            {
                if (System.IO.File.Exists(FilePath))
                {
                    System.IO.File.Delete(FilePath);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public class OzGPC_DownloadExportedAddressbook : OzGPC_DownloadHyperlink
    {
        public OzGPC_DownloadExportedAddressbook()
        {

        }
    }

}
