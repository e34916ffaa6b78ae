/*
 * Sends one sendSms request and returns the submit results. Invoke wraps the request object in a
 * SOAP 1.1 Message whose body the nested BodyWriter fills through XmlSerializer, and writes that
 * envelope into the POST body built by GetWebRequest. It then reads the envelope that
 * GetWebResponse returns and either throws its fault or deserializes the body. Url must be set
 * before the first call, since a null one makes new Uri throw.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Ozeki.SendSmsService
{
    /// <summary>
    /// SOAP client of Sunrise's SendSms service (Parlay X 2.2 send with Sunrise's charging and SMPP
    /// parameters, document/literal, SOAP 1.1). The envelope is written and read with
    /// System.ServiceModel's Message; the HTTP request goes through GetWebRequest and
    /// GetWebResponse, which a subclass may change (HTTP Basic, fault texts). An HTTP error answer
    /// with a body is handed on like a success, so its SOAP fault is read.
    /// </summary>
    public class SendSmsService
    {
        public string Url { get; set; }
        public bool PreAuthenticate { get; set; }
        public ICredentials Credentials { get; set; }

        protected virtual WebRequest GetWebRequest(Uri uri)
        {
#pragma warning disable SYSLIB0014
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
#pragma warning restore SYSLIB0014
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // SOAP 1.1 requires a SOAPAction header; the quoted empty string matches the empty
            // action that Invoke gives the Message.
            request.Headers["SOAPAction"] = "\"\"";
            request.Credentials = Credentials;
            request.PreAuthenticate = PreAuthenticate;
            return request;
        }

        protected virtual WebResponse GetWebResponse(WebRequest request)
        {
            try
            {
                return request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                // Only failures that brought back an HTTP answer become a response here; timeouts,
                // refused connections and name lookup failures have no Response and still throw.
                return e.Response;
            }
        }

        public SubmitResult[] sendSms(sendSms sendSms)
        {
            return Invoke<sendSmsResponse>(sendSms).result;
        }

        private T Invoke<T>(object body)
        {
            // MessageVersion.Soap11 carries no WS-Addressing, so the envelope gets no Action or To
            // headers, only the serialized body.
            Message message = Message.CreateMessage(MessageVersion.Soap11, "", new OzXmlSerializerBodyWriter(body));
            WebRequest request = GetWebRequest(new Uri(Url));
            // The writer is disposed before the stream, which flushes the whole envelope, and the
            // stream is closed before GetWebResponse asks for the answer. UTF-8 without a byte
            // order mark matches the charset in the content type.
            using (Stream stream = request.GetRequestStream())
            using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(stream, new UTF8Encoding(false), false))
            {
                message.WriteMessage(writer);
            }
            using (WebResponse response = GetWebResponse(request))
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(response.GetResponseStream(), XmlDictionaryReaderQuotas.Max))
            {
                Message reply = Message.CreateMessage(reader, int.MaxValue, MessageVersion.Soap11);
                if (reply.IsFault)
                {
                    // The second argument is the fault action, left empty; the exception's message
                    // comes from the fault's own reason.
                    throw new FaultException(MessageFault.CreateFault(reply, int.MaxValue), "");
                }
                using (XmlDictionaryReader bodyReader = reply.GetReaderAtBodyContents())
                {
                    // Reads the sendSmsResponse root in the send namespace. A response without
                    // result elements leaves result null, and sendSms passes that null on.
                    return (T)new XmlSerializer(typeof(T)).Deserialize(bodyReader);
                }
            }
        }

        private class OzXmlSerializerBodyWriter : BodyWriter
        {
            private readonly object _body;

            /// <summary>
            /// Passing true marks the body as buffered, so the Message may write it more than once.
            /// </summary>
            public OzXmlSerializerBodyWriter(object body) : base(true)
            {
                _body = body;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                new XmlSerializer(_body.GetType()).Serialize(writer, _body);
            }
        }
    }

    internal static class OzSunriseNamespaces
    {
        public const string Send = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local";
    }

    [XmlType(AnonymousType = true, Namespace = OzSunriseNamespaces.Send)]
    [XmlRoot("sendSms", Namespace = OzSunriseNamespaces.Send)]
    public class sendSms
    {
        [XmlElement("addresses", DataType = "anyURI")] public string[] addresses;
        public string senderName;
        public ChargingInformation charging;
        public string message;
        public string correlator;
        public bool receiptRequest;
        /// <summary>
        /// XmlSerializer writes receiptRequest only when this flag is true; left false, the element
        /// is omitted whatever receiptRequest holds. amountSpecified does the same for amount.
        /// </summary>
        [XmlIgnore] public bool receiptRequestSpecified;
        [XmlElement("smppParams")] public SmppParam[] smppParams;
    }

    [XmlType(Namespace = OzSunriseNamespaces.Send)]
    public class ChargingInformation
    {
        public string description;
        public string currency;
        public decimal amount;
        [XmlIgnore] public bool amountSpecified;
        public string code;
    }

    /// <summary>
    /// One SMPP parameter of the submit (SERVICE_TYPE, DATA_CODING ...).
    /// </summary>
    [XmlType(Namespace = OzSunriseNamespaces.Send)]
    public class SmppParam
    {
        public string key;
        /// <summary>
        /// The verbatim identifier lets the field, and therefore its element, be named string.
        /// </summary>
        public string @string;
    }

    [XmlType(AnonymousType = true, Namespace = OzSunriseNamespaces.Send)]
    [XmlRoot("sendSmsResponse", Namespace = OzSunriseNamespaces.Send)]
    public class sendSmsResponse
    {
        [XmlElement("result")] public SubmitResult[] result;
    }

    /// <summary>
    /// The SMSC's answer to a submit: one entry per message part or recipient.
    /// </summary>
    [XmlType(Namespace = OzSunriseNamespaces.Send)]
    public class SubmitResult
    {
        [XmlElement("messageInfo")] public MessageInfo[] messageInfo;
    }

    [XmlType(Namespace = OzSunriseNamespaces.Send)]
    public class MessageInfo
    {
        public string messageID;
        public string submitResult;
        public string submitResultDesc;
    }
}
