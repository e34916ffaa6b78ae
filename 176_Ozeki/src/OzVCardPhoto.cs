/*
 * Photo vCard item backed by an uploaded attachment. The Attachment setter remembers the first
 * file path, and GetValue reads that file, base64-encodes it and writes a PHOTO line in the format
 * of the item's Version. A missing file, an unsupported extension or a read failure gives an empty
 * string, so no PHOTO line is written.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardPhoto", Namespace = "Ozeki")]
    public class OzVCardPhoto : OzVCardItem
    {
        private FileInfo _fileInfo;
        private OzAttachmentList _attachment;

        [DataMember]
        [OzA_Form("Attachment", Label="Attachment", Type=typeof(OzGPC_VCardPhotoUploader), GroupBox="Additional",
            TabPage="General",  LabelPosition=OzA.LabelPosition.Above )]
        public OzAttachmentList Attachment
        {
            get { return _attachment; }
            set 
            {
                // Only the first path is used. A null or empty list, or a path that FileInfo
                // rejects, leaves the previous _fileInfo in place while the new list is still
                // stored.
                if(value != null && value.Count > 0)
                    try
                    {
                        _fileInfo = new FileInfo(value[0]);
                    }
                    catch { }

                _attachment = value;
            }
        }

        /// <summary>
        /// Checks that a path was set and that FileInfo reports the file as existing.
        /// </summary>
        public bool IsValidFile
        {
            get
            {
                if (_fileInfo == null)
                    return false;

                return _fileInfo.Exists;
            }
        }

        public FileInfo FileInfo
        {
            get { return _fileInfo; }
        }
        /// <summary>
        /// create GetValue method
        /// </summary>
        /// <returns>vCard data </returns>
        public override string GetValue()
        {
            string photoType = GetFileExtension();
            string base64str = GetBase64String();

            // Both parts must be present. For example, "pic.PNG" under 3.0 gives
            // "PHOTO;TYPE=PNG;ENCODING=b:<data>", and under 4.0 gives
            // "PHOTO:data:image/png;base64,<data>". Any other Version value gives an empty string.
            if (photoType != string.Empty && base64str != string.Empty)
            {
                switch (this.Version)
                {
                    case OzVCardItem.VCardVersion.x2_1:
                        return @"PHOTO;ENCODING=BASE64;" + photoType + ":" + base64str + OzVCardItem.EndOfLine;
                    case OzVCardItem.VCardVersion.x3_0:
                        return @"PHOTO;TYPE=" + photoType + ";ENCODING=b:" + base64str + OzVCardItem.EndOfLine;
                    case OzVCardItem.VCardVersion.x4_0:
                        return @"PHOTO:data:image/" + photoType.ToLower() + ";base64," + base64str + OzVCardItem.EndOfLine;
                }
            }

            return string.Empty;
        }

        private string GetBase64String()
        {
            if (IsValidFile)
            {
                try
                {
                    // The whole file is read into one buffer sized by its length; any open or read
                    // error yields an empty string.
                    using (FileStream file = _fileInfo.OpenRead())
                    {
                        long length = file.Length;
                        byte[] bytes = new byte[length];
                        file.Read(bytes, 0, (int)length);
                        return Convert.ToBase64String(bytes);
                    }
                }
                catch (Exception)
                { }
            }

            return string.Empty;
        }

        private string GetFileExtension()
        {
            if (_fileInfo == null || !_fileInfo.Exists)
            {
                return string.Empty;
            }

            // The extension match ignores case: ".jpg" and ".jpeg" both map to JPEG, and other
            // file types produce no PHOTO line.
            switch (_fileInfo.Extension.ToLower())
            {
                case ".jpg":
                case ".jpeg": return @"JPEG";
                case ".png": return @"PNG";
                case ".bmp": return @"BMP";
                case ".gif": return @"GIF";
                default: return string.Empty;
            } 
        }

        public override string ToString()
        {
            // The PHOTO line, which holds the whole base64 image, is passed through
            // CyneTraStrings.Substring with 50 for display.
            return CyneTraStrings.Substring(base.ToString(), 50);
        }
    }

}
