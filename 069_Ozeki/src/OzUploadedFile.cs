/*
 * Holds one uploaded file record as a managed item: its name, upload time and size text, each
 * tagged with a list attribute carrying a column key and label.
 */
using System;

namespace Ozeki
{
    [OzA_NiceTypeName("Uploaded file")]
    public class OzUploadedFile : OzManagedItem
    {
        [OzA_List("Filename", Label = "Name")]
        public string FileName { get; set; }

        [OzA_List("UploadDate", Label = "Upload date")]
        public DateTime UploadTime { get; set; }

        [OzA_List("Size")]
        public string Size { get; set; }

        public OzUploadedFile() 
            { }

        public OzUploadedFile(string name, DateTime uploadTime, string size)
        {
            FileName = name;
            UploadTime = uploadTime;
            Size = size;
        }
    }
}
