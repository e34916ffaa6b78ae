/*
 * Picture file filled from the clipboard. AbsolutePath is overridden only to attach form, list and
 * validation attributes, so the form edits it with OzGPC_PictureClipboard. That control's SetValue
 * and TryParse convert between this path and a download URL.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Picture clipboard", ShortName = "Clipboard")]
    [OzA_Icon("copy_paste_clipboard.svg")]
    [OzA_Description("Upload a picture from your clipboard.")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullFormWithoutHeader, DescriptionLabel = "Please upload a picture by pressing Ctrl+V.")]

    [DataContract(Name = "OzPictureFile_Clipboard",Namespace = "Ozeki")]
    public class OzPictureFile_Clipboard : OzPictureFile
    {   
        [OzA_Form("PictureFile", Label = "", TabPage = "General",
            GroupBox = GoroupBoxPicture,
            Type=typeof(OzGPC_PictureClipboard),LabelPosition = OzA.LabelPosition.Above,CSSStyle="width: 100%")]

        [OzA_List("Download",Type=typeof(OzGPC_Image))]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string AbsolutePath
        {
            get=>base.AbsolutePath;
            set=>base.AbsolutePath=value;
        }
    }
}
