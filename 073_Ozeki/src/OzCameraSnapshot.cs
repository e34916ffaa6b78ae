/*
 * Represents one saved camera image as a persistent named item. Assigning AbsolutePath derives the
 * file name, which becomes Name, and a web path relative to ZenbeNex.DataDir, which becomes
 * RelativePath for the preview and download links. Comment and CreateDate are user-facing
 * metadata. Deleting the item also removes its image file from disk, through HandleOnUpdated.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Camera snapshot")]
    [OzA_Icon("Camera_TypeIcon.svg", Mini16x16 = "OzPictureFile_PhotographedMini.png")]
    [OzA_FormHeader(DescriptionLabel = "This is a camera snapshot. Here you can add or edit a comment for your image.")]
    [DataContract(Name = "OzCamera_Snapshot", Namespace = "Ozeki")]
    public class OzCameraSnapshot : OzManagedItemWithName, IOzUpdateNotification, IOzExpiringItem
    {
        /// <summary>
        /// Serialized as a field, so deserialization restores the path without running the
        /// AbsolutePath setter; Name and RelativePath come back from their own stored values.
        /// </summary>
        [DataMember]
        private string _absolutePath;

        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public bool IsThumbnail { get; set; }
        [DataMember]
        public bool IsHidden { get; set; }

        public string AbsolutePath
        {
            get { return _absolutePath; }
            set
            {
                // Stored before the try block, so a path that fails to parse is still kept while
                // Name or RelativePath may keep earlier values; the failure is only logged.
                _absolutePath = value;

                try
                {
                    Name = Path.GetFileName(_absolutePath);

                    Uri path = new Uri(_absolutePath);
                    // The trailing separator makes MakeRelativeUri treat the data folder as a
                    // directory. For example, DataDir C:\Data and path C:\Data\Snapshots\a.jpg
                    // give /Snapshots/a.jpg.
                    Uri folder = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
                    RelativePath = "/" + folder.MakeRelativeUri(path).ToString();
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(M.LogSource, ex, "Invalid format: " + Path.GetFileName(_absolutePath));
                }
            }
        }
        [DataMember] [OzA_SQLColumn("FileName")]
        [OzA_Form("FileName", Label = "File", Type = typeof(OzGPC_Label), LabelPosition = OzA.LabelPosition.Before, CSSStyle = "max-width: 270px; word-break: break-word;", CSSLabel = "text-align: left;", GroupBox = "Snapshot")]
        [OzA_NiceTypeName("FileName")]
        public override string Name { get => base.Name; set => base.Name = value; }

        [DataMember]
        [OzA_List("Image", Type = typeof(OzGPC_ImageDownloadLink))]
        [OzA_Form("ImagePath", Label = "Preview", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_Image), CSSStyle = "max-width: 340px; width: 100%; height: 100%;", GroupBox = "Snapshot")]
        public string RelativePath { get; private set; }
        [DataMember]
        [OzA_List("Comment")]
        [OzA_Form("Comment", Label = "Comment", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_TextArea), CSSStyle = "max-width: 340px; height: 60px;", GroupBox = "Snapshot")]
        public string Comment { get; set; }
        [DataMember]
        [OzA_List("Create date")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public DateTime CreateDate { get; set; }

        public OzCameraSnapshot(string path)
            : this()
        {
            AbsolutePath = path;
        }
        public OzCameraSnapshot()
        {
            IsThumbnail = false;
            IsHidden = false;
            // DataContractSerializer does not run constructors, so these defaults apply only to
            // new snapshots; loaded ones keep their stored flags and CreateDate.
            CreateDate = OzDateTime.Now;
        }

        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            // Removes the image file once the item is deleted, then lets the base class finish its
            // update handling.
            if (type == OzUpdateEventType.Deleted)
                ZenbeNex.DeleteFile(AbsolutePath);
            return base.HandleOnUpdated(type);
        }
    }
}
