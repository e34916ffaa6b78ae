using System;
using System.Xml.Serialization;

namespace prireFen.SendSmsService
{
    /// <summary>
    /// A Parlay X address such as "tel:385981234567".
    /// </summary>
    [Serializable]
    [SoapType(Namespace = "http://www.csapi.org/schema/parlayx/common/v1_0")]
    public class EndUserIdentifier
    {
        [SoapElement(DataType = "anyURI")]
        public string value;
    }
}
