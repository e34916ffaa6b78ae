/*
 * Defines the background image item and the form control used to upload its picture. After the
 * uploader is given a value that is not a rooted path, it refuses further uploads and passes the
 * submitted text through unchanged. Disposing a background deletes its image file.
 */
using System.IO;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Ozeki
{
    
    public class OzGPC_BackgroundUploader : OzGPC_PictureFileInput
    {
        /// <summary>
        /// Starts true and only ever changes to false, which happens in SetValue.
        /// </summary>
        private bool _canUpload;

        public OzGPC_BackgroundUploader()
            : base(false, "Uploads", "Background")
        {
            _canUpload = true;
        }

        /// <summary>
        /// Any non-null value that is not a rooted path string disables uploading for this control.
        /// A non-string value counts too, since the cast gives null.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value != null && !Path.IsPathRooted(value as string))
            {
                _canUpload = false;
            }

            base.SetValue(value);
        }

        /// <summary>
        /// When uploading is disabled, this returns false and sets the output to the raw input
        /// string instead of parsing the upload.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            if (!_canUpload)
            {
                to = from;
                return false;
            }

            return base.TryParse(request, sender, from, out to);
        }
    }

    [OzA_NiceTypeName("Background", Plural = "Backgrounds")]
    [DataContract(Namespace = "Ozeki", Name = "OzBackground")]
    [OzA_FormHeader(DescriptionLabel = "You can add background images")]
    public class OzBackground : OzManagedItemWithName
    {
        private string _imagePath;

        [OzA_NiceTypeName("Name")]
        [OzA_Form(
            "Background name", Label = "Name", TabPage = "General", GroupBox = "Name")]
        [OzA_List("Background name")]
        [DataMember]
        [OzA_ComboOption]
        [OzA_Validator(typeof(Ozeki.OzValidator_NotEmpty))]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        [OzA_Form("Image", GroupBox = "Image", Label = "", TabPage = "General", 
            Description = "Please select the from your computer.",
            Type = typeof(OzGPC_BackgroundUploader))]
        [DataMember]
        public string ImagePath
        {
            get { return _imagePath; }
            // Null is ignored, so assigning null keeps the previous path.
            set { if(value != null) _imagePath = value; }
        }

        public OzBackground()
        {
        }
        public OzBackground(string name, string path)
        {
            Name = name;
            ImagePath = path;
        }

        /// <summary>
        /// Deletes the image file when a path is set, before the base disposal runs.
        /// </summary>
        protected override void SafeDispose()
        {
            if (!string.IsNullOrEmpty(ImagePath))
            {
                ZenbeNex.DeleteFile(ImagePath);
            }
            base.SafeDispose();
        }
    }
}
