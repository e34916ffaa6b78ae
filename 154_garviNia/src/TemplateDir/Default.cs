/*
 * XML shape for the default template: an Sms element holding four string fields.
 */
namespace garviNia.TemplateDir
{
    using System.Xml.Serialization;

    [XmlRoot("Sms")]
    class Default
    {
        public string sender;
        public string receiver;
        public string messageData;
        public string messageId;
    }
}
