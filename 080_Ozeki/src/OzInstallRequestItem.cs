/*
 * Describes one software package queued for installation. It wraps an OzProductSoftware together
 * with its creation time and its download-only and processed flags, and exposes the package's
 * icon, title and version as read-through list columns sorted ascending by title.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Software to install", ShortName = "Software", Plural = "Softwares")]
    [DataContract(Name = "OzInstallRequestItem", Namespace = "Ozeki")]
    public class OzInstallRequestItem : OzManagedItem
    {
        [DataMember]
        public readonly OzProductSoftware Software;
        [DataMember]
        public readonly DateTime CreateDate;
        [DataMember]
        public bool DownloadOnly;
        [DataMember]
        public bool IsProcessed;

        [OzA_List("Icon", Type = typeof(OzGPC_Image), InitParameters = new object[] { "", "width:32px; height:32px" })]
        public string Icon { get { return Software.ProductHeader.Icon; } }
        [OzA_List("Title")]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public string Title { get { return Software.Title; } }
        [OzA_List("Version")]
        public string Version { get { return Software.Version; } }

        public OzInstallRequestItem() { }
        /// <summary>
        /// CreateDate is set once here from OzDateTime.Now. The parameterless constructor leaves
        /// Software null, and ToString handles that by falling back to the base text.
        /// </summary>
        public OzInstallRequestItem(OzProductSoftware software, bool downloadOnly)
        {
            Software = software;
            CreateDate = OzDateTime.Now;
            DownloadOnly = downloadOnly;
        }
        public override string ToString()
        {
            if (Software == null) return base.ToString();
            return Software.NamePlusVersion;
        }
    }
}
