/*
 * Holds one map marker: a location string that is either an address or "latitude;longitude", the
 * parsed coordinates, display flags and a chosen icon. Setting LocationString reparses the
 * coordinates through SetLatLng, while setting Name, ShowName or Icon rebuilds the cached
 * IconBase64 image through GenerateIconBase64. IconID stores only the icon's ID and resolves it
 * through the icon manager singleton, and Switch exposes the marker itself so a list column can
 * toggle MarkerEnabled.
 */
using Ozeki;
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Location marker", ShortName = "Marker")]
    [OzA_Icon("GoogleMaps_LocationMarker.svg")]
    [OzA_Description("A location marker which can be displayed on Google Maps.")]
    [OzA_FormHeader(DescriptionLabel = "Specify a unique name for your marker or edit location settings.")]
    [DataContract(Name = "OzLocationMarker", Namespace = "Ozeki")]
    public class OzLocationMarker : OzManagedItemWithName
    {
        /// <summary>
        /// Only SetLatLng writes these, and only when both parts parse; on a failed parse they keep
        /// their previous values and only ValidCoordinates drops to false.
        /// </summary>
        [DataMember(Name = "longitude")]
        public double Longitude;
        [DataMember(Name = "latitude")]
        public double Latitude;
        [DataMember(Name = "isValid")]
        public bool ValidCoordinates;
        private string _locationString;
        private bool _showName;
        private OzLocationMarkerIcon _icon;

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_List("Name", Order = -1)]
        [OzA_Form("Name", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Identification", Description = "Please specify a unique name for your marker.")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public override string Name
        {
            get => base.Name;
            set
            {
                base.Name = value;
                // Rebuilding here keeps the name drawn on the icon in step with the marker name.
                GenerateIconBase64();
            }                
        }
        
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_List("Location")]
        [OzA_Form("Location", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Marker", LabelPosition = OzA.LabelPosition.Above, CSSStyle ="width: 220px;",
            Description = @"Please provide a valid location string.", Popup =
            @"The location string can be an address or a pair of coordinates on the map.
                When providing coordinates, latitude and longitude must be separated with a semicolon. 
                E.g.: 51.508742;-0.120850")]
        public string LocationString
        {
            get
            {
                return _locationString;
            }
            set
            {
                _locationString = value;
                // Each assignment reparses, so a plain address such as "London" leaves
                // ValidCoordinates false.
                SetLatLng();
            }
        }
        
        [DataMember]
        [OzA_Form("ShowName", Label ="", TabPage = "General", GroupBox = "Icon", After = "<b>Show location marker name</b>",
            LabelPosition = OzA.LabelPosition.Above, Description = @"Check if you wish to display the marker's name<br> on the map. 
                This function works with custom markers only.", Order = 2)]
        public bool ShowName {
            get => _showName;
            set {
                _showName = value;
                GenerateIconBase64();
            }                    
        }

        [DataMember]
        public string IconID {
            get {
                if (Icon == null)
                    return null;

                return Icon.ID;
            }
            set {
                // Only a non-empty ID replaces the icon, looked up in the icon manager; null or
                // empty keeps the current one. This sets the field directly, so IconBase64 is not
                // regenerated.
                if (!string.IsNullOrEmpty(value))
                    _icon = OzLocationMarkerIcon_Manager.Instance[value];
            }
        }

        [OzA_Form("Icon", Type = typeof(OzGPC_LocationMarkerIconCombo), TabPage = "General", GroupBox = "Icon", CSSStyle = "width: 184px;", CSSLabel ="text-align: left;",
            Description = "Please select an icon for your marker.", Order = 1, 
            Popup = @"You may select a custom marker icon you have uploaded or use the default Google Maps marker.")]
        public OzLocationMarkerIcon Icon {
            get => _icon;
            set {
                _icon = value;
                GenerateIconBase64();
            }                                             
        }

        /// <summary>
        /// Cached image from GenerateIconBase64; it is serialized itself rather than rebuilt when
        /// IconID is restored.
        /// </summary>
        [DataMember]
        public string IconBase64 { get; set; }

        [DataMember]
        [OzA_Form("MarkerEnabled", Label = "", LabelPosition = OzA.LabelPosition.Above, After = "<b>Enable marker</b>",
            Description = "Enable or disable your marker on the map.", TabPage = "General", GroupBox = "Marker")]
        public bool MarkerEnabled { get; set; }

        [OzA_List("Enabled", Type = typeof(OzGPC_LocationMarkerSwitch), Order = 1000)]
        public OzLocationMarker Switch => this;

        [DataMember]
        [OzA_List("Created", Width = "160px")]
        public DateTime CreateDate { get; set; }

        public OzLocationMarker(string locationString) : this()
        {
            LocationString = locationString;
        }

        /// <summary>
        /// Defaults are enabled, name shown and local creation time; the ShowName field is set
        /// directly, so no icon is generated here.
        /// </summary>
        public OzLocationMarker() 
        {
            CreateDate = DateTime.Now;
            MarkerEnabled = true;
            _showName = true;
        }        

        private void SetLatLng()
        {
            ValidCoordinates = false;

            // Example: "51.508742;-0.120850" gives latitude 51.508742 and longitude -0.120850; the
            // first part is always the latitude and parts after the second are ignored.
            string[] list = LocationString.Split(';');

            // Fewer than two parts, or a part that fails to parse, returns with ValidCoordinates
            // false.
            if (list.Length < 2)
                return;

            double latitude;
            if (!CyneTraStrings.TryToDoubleInvariant(list[0], out latitude))
                return;

            double longitude;
            if (!CyneTraStrings.TryToDoubleInvariant(list[1], out longitude))
                return;

            Latitude = latitude;
            Longitude = longitude;
            ValidCoordinates = true;
        }

        private void GenerateIconBase64()
        {
            // Without an icon the cached image is cleared; without an image renderer it is left
            // unchanged.
            if (Icon == null)
            {
                IconBase64 = string.Empty;
                return;
            }

            if (OzLocationMarkerImage.Instance == null)
                return;

            // The name is passed for drawing only when ShowName is set; otherwise an empty string
            // is sent.
            string name = ShowName ? Name : string.Empty;

            IconBase64 = OzLocationMarkerImage.Instance.GetIconBase64(Icon.AbsolutePath, name);
        }       

        public override string ToString()
        {
            return LocationString;
        }
    }
}
