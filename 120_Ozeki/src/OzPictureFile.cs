/*
 * Serializable record of one picture file in the data directory. Assigning AbsolutePath derives
 * RelativePath and reads the image to store its resolution. RelativePath then drives the file
 * name, equality, hashing and the "/"-rooted URLs used by the description, content and preview
 * views. The creation time is read lazily from the file, and a Deleted update removes the file
 * from disk. The known-type attributes let the data contract serializer handle the uploaded,
 * photographed and clipboard subclasses.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A class for storing information of a picture file.
    /// </summary>
    [DataContract]
    [OzA_Icon("OzPictureFile.png", Mini16x16 = "OzPictureFileMini.png")]
    [OzA_NiceTypeName("Picture file", ShortName = "Picture")]

    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullFormWithoutHeader)]

    [KnownType(typeof(OzPictureFile_Uploaded))]
    [KnownType(typeof(OzPictureFile_Photographed))]
    [KnownType(typeof(OzPictureFile_Clipboard))]

    public class OzPictureFile : OzContent, IOzUpdateNotification
    {
        protected const string GoroupBoxPicture = "Picture";

        /// <summary>
        /// Image file path relative to the data directory.
        /// </summary>
        [DataMember]        
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public virtual string RelativePath { get; set; }

        /// <summary>
        /// Serialized as a field, so deserialization restores it without running the setter.
        /// RelativePath is serialized separately, and PictureResolution is not serialized.
        /// </summary>
        [DataMember]
        private string _absolutePath;
        
        /// <summary>
        /// Absolute path of the image file.
        /// </summary>
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public virtual string AbsolutePath
        {
            get => _absolutePath;
            set
            {
                _absolutePath = value;
                try
                {
                    // Example with DataDir "C:\Data": "C:\Data\img\a b.png" gives the relative URI
                    // "img/a%20b.png", which unescapes to "img/a b.png". The result uses '/'
                    // separators.
                    Uri fileUri = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
                    Uri filePathUri = new Uri(_absolutePath);
                    RelativePath = Uri.UnescapeDataString(fileUri.MakeRelativeUri(filePathUri).ToString());
                    // RelativePath is assigned before the image is opened. A file that cannot be
                    // read therefore still updates both paths, and only PictureResolution keeps
                    // its previous value. Exceptions are logged as a bad format and not rethrown.
                    var img = OzImageWrapper.Instance.CreateImageFromFile(AbsolutePath);
                    PictureResolution = new OzResolution(img.Width, img.Height);
                }
                catch (Exception)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, "Bad picture format:" + Path.GetFileName(_absolutePath));
                }
            }
        }

        /// <summary>
        /// Short name of the picture file
        /// </summary>
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_ComboOption]
        public string FileName => Path.GetFileName(RelativePath);


        [OzA_Order(Direction = OzOrderDirection.Descending)]
        [OzA_List("Creation date")]
        [DataMember]
        public override DateTime CreatedTime
        {
            get
            {
                // The default DateTime means "not yet known". The file's creation time is used
                // when the file exists; otherwise the current time is used, including when reading
                // fails. The result is cached, so this runs once.
                if (_createdTime == default)
                {
                    try
                    {
                        if (File.Exists(AbsolutePath))
                        {
                            _createdTime = File.GetCreationTime(AbsolutePath);
                        }
                        else
                        {
                            _createdTime = OzDateTime.Now;
                        }
                    }
                    catch (Exception e)
                    {
                        OzLogger.Log(ZenbeNex.LogSourceFileManager,LogLevel.Error,"Could not get file creation time for "+AbsolutePath+". "+e.Message);
                        _createdTime = OzDateTime.Now;
                    }
                        
                }

                return _createdTime;
            }
            set => _createdTime = value;
        }

        private DateTime _createdTime;

        /// <summary>
        /// Not serialized, so it stays unset after deserialization until AbsolutePath is assigned
        /// or ResizePictureFile succeeds.
        /// </summary>
        public OzResolution PictureResolution { get; private set; }
        public OzPictureFile()
        {

        }

        public OzPictureFile(string path)
        {
            AbsolutePath = path;
        }

        /// <summary>
        /// Overwrites the file at AbsolutePath with the resized image. On any exception it returns
        /// false, and PictureResolution keeps its old value.
        /// </summary>
        public bool ResizePictureFile(OzResolution res)
        {
            try
            {
                OzImage image = OzImageWrapper.Instance.CreateImageFromFile(AbsolutePath);
                OzImg img = new OzImg(image);
                img.Resize(res.Width, res.Height).Image.Save(AbsolutePath);
                PictureResolution = res;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Equality uses only RelativePath, compared ordinally, so two records with null
        /// RelativePath are equal. GetHashCode hashes the same field, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            OzPictureFile pic = obj as OzPictureFile;
            if (pic != null && pic.RelativePath == RelativePath)
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            hash = hash ^ ((RelativePath != null) ? RelativePath.GetHashCode() : 0);
            return hash;
        }

        protected override OzGPC GetDescriptionGPC()
        {
            // Makes RelativePath root-relative for the browser, e.g. "img/a.png" becomes
            // "/img/a.png".
            var imagePath = "/" + RelativePath;
            OzGPC_List listAsDescription = new OzGPC_List();
            listAsDescription.Orientation = OzListItemType.Vertical;
            listAsDescription.ItemDistance= OzPixel.Format(5);

            OzGPC_List holederList = new OzGPC_List();
            holederList.Orientation= OzListItemType.Vertical;

            var hyperlink = new OzGPC_Hyperlink(imagePath, FileName);
            hyperlink.Download = true;
            holederList.Add(hyperlink);
            listAsDescription.Add(holederList);
            listAsDescription.Add(new OzGPC_PictureSimple(imagePath));
          
            return listAsDescription;
        }

        public override OzGPC GetContentGPC()
        {
            var imagePath = "/" + RelativePath;
            OzGPC_List listAsContent = new OzGPC_List();
            listAsContent.Orientation = OzListItemType.Vertical;
            listAsContent.ItemDistance = OzPixel.Format(5);
            listAsContent.Add(new OzGPC_Label(FileName));
            listAsContent.Add(new OzGPC_PictureSimple(imagePath));            

            return listAsContent;
        }

        protected override OzGPC GetContentTypeGPC()
        {
            return new OzGPC_Image("OzPictureFileMini.png");
        }

        public override string ToString()
        {
            return "Picture: " + FileName;
        }
        public override OzGPC GetPreviewIconGPC()
        {
            return new OzGPC_PictureSimple("/" + RelativePath);
        }

        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            // Only a Deleted update touches the disk. It returns false when the file is already
            // missing or cannot be deleted, and true otherwise.
            if (type != OzUpdateEventType.Deleted)
                return true;
            string absolutePath = AbsolutePath;

            if (!ZenbeNex.FileExists(absolutePath))
                return false;
            if (!ZenbeNex.DeleteFile(absolutePath))
                return false;

            return true;
        }
    }
}
