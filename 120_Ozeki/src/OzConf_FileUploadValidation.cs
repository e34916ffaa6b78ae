/*
 * A serializable configuration object, registered under ConfigId, holds the switches for checking
 * uploaded file names, extensions and binary content, and the OzA_Form attributes turn each
 * property into a checkbox on the "General" tab. Only the two settable properties marked
 * DataMember are stored. SkipUnsupportedFileContentValidation has no setter and no DataMember, so
 * it is never stored and always reads true.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Auth;
using Ozeki.Base;
using Ozeki.Html;

namespace Ozeki
{
    [Serializable]
    [OzA_Icon("OzFeatureP2PFileExchangeConfig_icon.svg")]
    [OzA_NiceTypeName("File upload validation")]
    [OzA_FormHeader(DescriptionLabel = "Controls how the system validates uploaded file names, extensions, and binary file content.")]
    [DataContract(Name = "OzConf_FileUploadValidation", Namespace = "Ozeki")]
    public class OzConf_FileUploadValidation : OzConf
    {
        /// <summary>
        /// Passed to the base constructor as this configuration's identifier.
        /// </summary>
        public const string ConfigId = "File upload validation";

        /// <summary>
        /// Stored with the configuration; a new instance starts at false, so strict content
        /// checking stays on until someone ticks this box.
        /// </summary>
        [DataMember]
        [OzA_Form("DisableStrictFileContentValidation",
        Label = "",
        After = "Disable strict file content validation",
        Description = "Disables strict file content validation during upload. When enabled, the system will not verify whether the uploaded file content matches the expected file format based on magic bytes.",
        Popup = "Turning this on reduces upload protection. File content validation helps detect files whose binary content does not match the expected format, even if the file name or MIME type appears valid.",
        TabPage = "General",
        GroupBox = "File upload validation")]
        public bool DisableStrictFileContentValidation { get; set; }

        /// <summary>
        /// Expression-bodied and without DataMember, so the form shows it but the value is not
        /// persisted and no assignment can change it from true.
        /// </summary>
        [OzA_Form("SkipUnsupportedFileContentValidation",
        Label = "",
        After = "Skip unsupported file content validation",
        Description = "Skips strict file content validation for file formats that are not currently supported by magic byte detection. When enabled, only supported and detectable file types will be strictly validated.",
        Popup = "Use this if your system accepts file formats that cannot currently be verified by the content validator. Supported formats will still be checked strictly, while unsupported formats will be accepted without binary signature validation.",
        TabPage = "General",
        GroupBox = "File upload validation",
        Visibility = OzVisibility.Visible)]
        public bool SkipUnsupportedFileContentValidation => true;

        /// <summary>
        /// Stored like DisableStrictFileContentValidation; false by default, so extension checking
        /// is on unless switched off.
        /// </summary>
        [DataMember]
        [OzA_Form("DisableExtensionValidation",
        Label = "",
        After = "Disable extension validation",
        Description = "Disables file extension validation during upload. When enabled, the system will not verify whether the uploaded file name matches the configured list of allowed extensions or accept patterns.",
        Popup = "Turning this on reduces upload protection. File extension validation helps block unexpected file types early, but it should always be combined with MIME and file content validation.",
        TabPage = "General",
        GroupBox = "File upload validation")]
        public bool DisableExtensionValidation { get; set; }

        /// <summary>
        /// Hands ConfigId to the base class so every instance carries the same identifier.
        /// </summary>
        public OzConf_FileUploadValidation() : base(ConfigId)
        {
        }
    }
}
