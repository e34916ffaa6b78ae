using System.Xml.Serialization;

namespace Ozeki.OzML.Commands
{
    /// <summary>The reply type a GetConfig command declares.</summary>
    [XmlRoot("Response")]
    public class OzApi_CommandResult_GetConfig : OzApi_CommandResultStandard
    {
        public OzApi_CommandResult_GetConfig() { }
    }
}
