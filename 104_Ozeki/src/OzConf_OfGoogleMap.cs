/*
 * Holds the Google Map connection's settings and adds a serialized ZoomLevel, which the map test
 * form applies when markers are added or updated.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_OfGoogleMap", Namespace = "Ozeki")]
    public class OzConf_OfGoogleMap : OzConf_C_Chat
    {
        #region Properties

        /// <summary>
        /// Serialized through the data contract and edited in the Map settings group on the
        /// Advanced tab.
        /// </summary>
        [DataMember]
        [OzA_Form("ZoomLevel", Label = "Map zoom level", TabPage = "Advanced", GroupBox = "Map settings", InitParameters = new object[] { "ZoomLevel", 0, 0, 19 }, GroupBoxHidden = true, CSSLabel = "text-align: left;", Description = "Set a desired zoom level you wish to use when adding markers.")]
        public int ZoomLevel { get; set; }

        #endregion Properties

        #region Constructors

        public OzConf_OfGoogleMap() : base()
        {
            // Default zoom used until the user changes it.
            ZoomLevel = 8;
        }

        #endregion Constructors
    }
}
