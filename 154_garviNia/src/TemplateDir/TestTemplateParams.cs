/*
 * Gives the XML shapes for the test template: a TestTemplate request whose ordered elements end in
 * a dst list of numbers, and a TestTemplate reply holding result and description.
 */
namespace garviNia.TemplateDir
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "TestTemplate")]
    public class TestTemplate_SendRequest
    {
        [XmlElement(Order = 1)]
        public string action;
        [XmlElement(Order = 2)]
        public string userName;
        [XmlElement(Order = 3)]
        public string password;
        [XmlElement(Order = 4)]
        public string textMessage;
        [XmlElement(Order = 5)]
        public string sender;
        [XmlElement(Order = 6)]
        public string receiver;
        [XmlElement(Order = 7)]
        public Dst dst;
    }

    [XmlRoot(ElementName = "TestTemplate")]
    public class TestTemplate_SendResponse
    {
        [XmlElement(Order = 1)]
        public string result;
        [XmlElement(Order = 2)]
        public string description;
    }

    [XmlRoot(ElementName = "dst")]
    [XmlType("HttpProvider.TestTemplate.Dst")]
    public class Dst
    {
        /// <summary>
        /// XmlElement on an array writes each number as its own num element directly under dst,
        /// with no wrapper element.
        /// </summary>
        [XmlElement(Order = 1)]
        public string[] num;
    }
}
