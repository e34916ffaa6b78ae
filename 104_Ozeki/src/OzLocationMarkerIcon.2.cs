/*
 * Describes an uploaded marker icon image: its name, its absolute file path and a path relative to
 * the data directory that the list shows as a download link. Assigning a non-empty AbsolutePath
 * derives RelativePath, and disposing the item passes AbsolutePath to ZenbeNex.DeleteFile.
 */
using Ozeki;
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Location marker icon", ShortName = "Marker icon")]
    [OzA_Icon("Landscape_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Upload an image to use as a custom marker icon on your Google Map.")]
    [DataContract(Name = "OzLocationMarkerIcon", Namespace = "Ozeki")]
    public class OzLocationMarkerIcon : OzManagedItemWithName
    {
        private string _absolutePath;

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_ComboOption]
        [OzA_Form("Name", TabPage = "General", GroupBox = "Identification", Description = "Please provide a unique name for your icon.")]
        [OzA_List("Name")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public override string Name {
            get => base.Name;
            set => base.Name = value;
        }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Icon", LabelPosition = OzA.LabelPosition.Above, TabPage = "General", GroupBox = "Image", 
            Description = "Please upload an image file to use as a custom marker.", Type = typeof(OzGPC_PictureFileUpload))]
        public string AbsolutePath {
            get
            {
                return _absolutePath;
            }
            set
            {
                _absolutePath = value;

                // Null or empty leaves RelativePath unchanged, so constructing with only a name
                // sets no relative path.
                if (!string.IsNullOrEmpty(value))
                    SetRelativePath();
            }
        }

        [DataMember]
        [OzA_List("Image", Type = typeof(OzGPC_ImageDownloadLink))]
        public string RelativePath { get; set; }

        /// <summary>
        /// Both paths become URIs and the file is made relative to the data directory plus a
        /// trailing separator; e.g. data directory C:\Data and file C:\Data\Icons\a.png give
        /// "/Icons/a.png". A relative or malformed path throws in the Uri constructor, which is
        /// logged with the file name and leaves RelativePath unchanged.
        /// </summary>
        private void SetRelativePath()
        {
            try
            {
                Uri fromUri = new Uri(_absolutePath);
                Uri toUri = new Uri(ZenbeNex.DataDir + System.IO.Path.DirectorySeparatorChar);
                RelativePath = "/" + toUri.MakeRelativeUri(fromUri).ToString();
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(M.LogSource, e, string.Concat("Invalid format: ", System.IO.Path.GetFileName(_absolutePath)));
            }
        }

        public OzLocationMarkerIcon() { }

        public OzLocationMarkerIcon(string name) : this(name, null) { }

        public OzLocationMarkerIcon(string name, string fullPath)
        {
            Name = name;
            AbsolutePath = fullPath;
        }

        protected override void SafeDispose()
        {
            // Runs only when a path is set; an icon made from a name alone deletes nothing.
            if (!string.IsNullOrEmpty(AbsolutePath))
                ZenbeNex.DeleteFile(AbsolutePath);
        }
    }
}
