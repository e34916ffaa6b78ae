/*
 * A named map marker whose location text is parsed into latitude and longitude whenever it is set.
 * Changing the name, the ShowName flag or the icon rebuilds a Base64 icon image, which includes
 * the name only when ShowName is on. The icon is stored by ID and looked up again through the icon
 * manager. The attributes drive the list and form UI and the data-contract persistence.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Location marker", ShortName = "Marker")]
  [OzA_Icon("GoogleMaps_LocationMarker.svg")]
  [OzA_Description("A location marker which can be displayed on Google Maps.")]
  [OzA_FormHeader(DescriptionLabel = "Specify a unique name for your marker or edit location settings.")]
  [DataContract(Name = "OzLocationMarker", Namespace = "Ozeki")]
  public class OzLocationMarker : OzManagedItemWithName
  {
    private string _locationString;
    private bool _showName;
    private OzLocationMarkerIcon _icon;
    /// <summary>
    /// Latitude and Longitude are meaningful only while ValidCoordinates is true. A failed parse
    /// keeps their previous values.
    /// </summary>
    [DataMember(Name = "longitude")] public double Longitude;
    [DataMember(Name = "latitude")] public double Latitude;
    [DataMember(Name = "isValid")] public bool ValidCoordinates;

    [DataMember]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    [OzA_List("Name", Order = -1)]
    [OzA_Form("Name", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Identification",
      Description = "Please specify a unique name for your marker.")]
    [OzA_Order(Direction = OzOrderDirection.Ascending)]
    public override string Name
    {
      get => base.Name;
      set
      {
        base.Name = value;
        // The icon image may include the name, so it is rebuilt on every rename.
        GenerateIconBase64();
      }
    }

    [DataMember]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    [OzA_List("Location")]
    [OzA_Form("Location",
      Type = typeof(OzGPC_TextBox),
      TabPage = "General",
      GroupBox = "Marker",
      LabelPosition = OzA.LabelPosition.Above,
      CSSStyle = "width: 220px;",
      Description = "Please provide a valid location string.",
      Popup = @"The location string can be an address or a pair of coordinates on the map.
                When providing coordinates, latitude and longitude must be separated with a semicolon. 
                E.g.: 51.508742;-0.120850")]
    public string LocationString
    {
      get => _locationString;
      set
      {
        _locationString = value;
        // Every assignment parses again, so ValidCoordinates always reflects the current string.
        SetLatLng();
      }
    }

    [DataMember]
    [OzA_Form("ShowName",
      Label = "",
      TabPage = "General",
      GroupBox = "Icon",
      After = "<b>Show location marker name</b>",
      LabelPosition = OzA.LabelPosition.Above,
      Description = "Check if you wish to display the marker's name<br> on the map. \r\n                This function works with custom markers only.",
      Order = 2)]
    public bool ShowName
    {
      get => _showName;
      set
      {
        _showName = value;
        GenerateIconBase64();
      }
    }

    [DataMember]
    public string IconID
    {
      // This is null when no icon is chosen.
      get => Icon?.ID;
      set
      {
        // Null or empty values are ignored, so the previous icon stays. The icon field is set
        // directly, which skips GenerateIconBase64, so IconBase64 is left as it was.
        if (!string.IsNullOrEmpty(value))
          _icon = OzLocationMarkerIcon_Manager.Instance[value];
      }
    }

    [OzA_Form("Icon",
      Type = typeof(OzGPC_LocationMarkerIconCombo), TabPage = "General",
      GroupBox = "Icon", CSSStyle = "width: 184px;", CSSLabel = "text-align: left;",
      Description = "Please select an icon for your marker.", Order = 1,
      Popup = "You may select a custom marker icon you have uploaded or use the default Google Maps marker.")]
    public OzLocationMarkerIcon Icon
    {
      get => _icon;
      set
      {
        _icon = value; 
        GenerateIconBase64();
      }
    }

    [DataMember]
    public string IconBase64 { get; set; }

    [DataMember]
    [OzA_Form("MarkerEnabled",
      Label = "",
      LabelPosition = OzA.LabelPosition.Above,
      After = "<b>Enable marker</b>",
      Description = "Enable or disable your marker on the map.",
      TabPage = "General",
      GroupBox = "Marker")]
    public bool MarkerEnabled { get; set; }

    /// <summary>
    /// Returns the marker itself, so the list column can build an OzGPC_LocationMarkerSwitch around
    /// it.
    /// </summary>
    [OzA_List("Enabled", Type = typeof(OzGPC_LocationMarkerSwitch), Order = 1000)]
    public OzLocationMarker Switch => this;

    [DataMember]
    [OzA_List("Created", Width = "160px")]
    public DateTime CreateDate { get; set; }

    public OzLocationMarker(string locationString) : this()
    {
      // Chaining to the parameterless constructor first means the defaults are in place before the
      // location is parsed.
      LocationString = locationString;
    }

    /// <summary>
    /// DataContractSerializer does not run constructors, so these defaults apply only to markers
    /// created in code. The ShowName field is set directly, so no icon is generated here.
    /// </summary>
    public OzLocationMarker()
    {
      CreateDate = DateTime.Now;
      MarkerEnabled = true;
      _showName = true;
    }

    /// <summary>
    /// "51.508742;-0.120850" splits into two parts, giving Latitude 51.508742, Longitude -0.120850
    /// and ValidCoordinates true. Text with no semicolon, such as an address, yields one part and
    /// returns early. In "1;2;3", only the first two parts are used.
    /// </summary>
    private void SetLatLng()
    {
      // The flag is cleared first, so every early return leaves the marker marked invalid.
      ValidCoordinates = false;
      var coords = LocationString.Split(';');
      if (coords.Length < 2)
      {
        return;
      }

      if (!CyneTraStrings.TryToDoubleInvariant(coords[0], out var lat))
      {
        return;
      }

      if (!CyneTraStrings.TryToDoubleInvariant(coords[1], out var lon))
      {
        return;
      }

      Latitude = lat;
      Longitude = lon;
      ValidCoordinates = true;
    }

    private void GenerateIconBase64()
    {
      // With no icon, the image is cleared to an empty string and the default map marker is
      // implied.
      if (Icon == null)
      {
        IconBase64 = string.Empty;
        return;
      }

      // When no image builder exists, IconBase64 keeps its previous value instead of being
      // cleared.
      if (OzLocationMarkerImage.Instance == null) return;
      var name = ShowName ? Name : string.Empty;
      IconBase64 = OzLocationMarkerImage.Instance.GetIconBase64(Icon.AbsolutePath, name);
    }

    public override string ToString()
    {
      return LocationString;
    }
  }
}
