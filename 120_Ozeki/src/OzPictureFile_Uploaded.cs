/*
 * Declares the picture-file entity for pictures uploaded from the user's device and sets its type
 * name, icons, description and form header. Its only member forwards AbsolutePath to the base, and
 * the override exists to carry attributes.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Picture uploaded by the user. 
    /// </summary>
    [OzA_NiceTypeName("Uploaded picture file", ShortName = "Uploaded")]
    [OzA_Icon("OzPictureFile_Uploaded.png", Mini16x16 = "OzPictureFile_UploadedMini.png")]
    [DataContract(Name = "OzPictureFile_Uploaded", Namespace = "Ozeki")]
    [OzA_Description("Upload a picture from your device using drag and drop")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "Please upload your picture file, and please provide a description. You can drag and drop the picture in the grey outlined area.")]
    public class OzPictureFile_Uploaded : OzPictureFile
    {
        /// <summary>
        /// Value of an uploaded file.
        /// </summary>
        [OzA_Form("PictureFile", Label = "Picture file path", TabPage = "General", GroupBox = "Picture", Type = typeof(OzGPC_PictureFileInput),LabelPosition= OzA.LabelPosition.Above, CSSStyle = "width: 100%")]
        [OzA_List("Download", Type = typeof(OzGPC_Image))]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string AbsolutePath
        {
            // The attributes make the form edit the path with a full-width OzGPC_PictureFileInput
            // labelled above, and show it as an image in lists. OzValidator_NotEmpty rejects a
            // form left without a picture.
            get
            {
                return base.AbsolutePath;
            }
            set
            {
                base.AbsolutePath = value;
            }
        }
    }
}
