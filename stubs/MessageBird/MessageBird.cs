// Stand-in for the MessageBird C# REST client library (namespaces MessageBird.Net, .Resources,
// .Objects, .Utilities), which no served package provides. It holds only the members that the
// MessageBird protocol layer (177 OzP_MessageBird) calls, doing their real work: RestClient.Create
// POSTs a message as JSON to <Endpoint>/messages with the header "Authorization: AccessKey <key>"
// (through the proxy the injector gives) and reads the message the API answers with, its id and
// the status of each recipient; an error answer ({"errors":[{"description": ...}]}) throws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MessageBird.Net.ProxyConfigurationInjector;
using MessageBird.Objects;
using MessageBird.Resources;
using Newtonsoft.Json.Linq;

namespace MessageBird.Net.ProxyConfigurationInjector
{
    public interface IProxyConfigurationInjector
    {
        IWebProxy InjectProxyConfiguration(IWebProxy webProxy, Uri uri);
    }
}

namespace MessageBird.Net
{
    public interface IRestClient
    {
        T Create<T>(T resource) where T : Resource;
    }

    public class RestClient : IRestClient
    {
        public string AccessKey { get; private set; }
        public string Endpoint { get; set; } = "https://rest.messagebird.com";
        private readonly IProxyConfigurationInjector _proxyInjector;

        public RestClient(string accessKey, IProxyConfigurationInjector proxyConfigurationInjector = null)
        {
            AccessKey = accessKey;
            _proxyInjector = proxyConfigurationInjector;
        }

        public T Create<T>(T resource) where T : Resource
        {
            Uri uri = new Uri(Endpoint.TrimEnd('/') + "/" + resource.Name);
            IWebProxy proxy = _proxyInjector?.InjectProxyConfiguration(null, uri);
            using (var handler = new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null })
            using (var client = new HttpClient(handler))
            using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                request.Headers.TryAddWithoutValidation("Authorization", "AccessKey " + AccessKey);
                request.Headers.TryAddWithoutValidation("Accept", "application/json");
                request.Content = new StringContent(resource.Serialize(), Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = client.Send(request))
                {
                    string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // A failed answer throws a plain Exception whose text joins each error's
                    // description and code, or gives only the HTTP status when the body holds no
                    // readable errors list; the real client throws its own ErrorException, which
                    // carries the list of errors.
                    if (!response.IsSuccessStatusCode)
                        throw new Exception(ErrorText(body, response.StatusCode));
                    resource.Deserialize(body);
                    return resource;
                }
            }
        }

        private static string ErrorText(string body, HttpStatusCode status)
        {
            try
            {
                var errors = JObject.Parse(body)["errors"] as JArray;
                if (errors != null && errors.Count > 0)
                    return string.Join("; ", errors.Select(e => (string)e["description"] + " (" + (string)e["code"] + ")"));
            }
            catch (Newtonsoft.Json.JsonException) { }
            return "MessageBird answered HTTP " + (int)status + ".";
        }
    }
}

namespace MessageBird.Resources
{
    public abstract class Resource
    {
        public string Name { get; protected set; }
        public object Object { get; protected set; }
        public abstract string Serialize();
        public abstract void Deserialize(string resource);
    }

    public class Messages : Resource
    {
        public Messages(Message message)
        {
            Name = "messages";
            Object = message;
        }

        public override string Serialize()
        {
            return ((Message)Object).ToJson().ToString(Newtonsoft.Json.Formatting.None);
        }

        public override void Deserialize(string resource)
        {
            Object = Message.FromJson(JObject.Parse(resource));
        }
    }
}

namespace MessageBird.Objects
{
    public enum DataEncoding { Plain, Unicode, Auto }

    public enum MessageType { Sms, Binary, Flash }

    public class MessageOptionalArguments
    {
        public MessageType Type { get; set; } = MessageType.Sms;
        public DataEncoding Encoding { get; set; } = DataEncoding.Plain;
        public Hashtable TypeDetails { get; set; }
        public string Reference { get; set; }
        public string ReportUrl { get; set; }
    }

    public class Recipient
    {
        public enum RecipientStatus { Scheduled, Sent, Buffered, Delivered, Expired, DeliveryFailed }

        public long Msisdn { get; set; }
        public RecipientStatus? Status { get; set; }
        public DateTime? StatusDatetime { get; set; }
    }

    public class Recipients
    {
        public List<Recipient> Items { get; set; } = new List<Recipient>();

        public Recipients() { }

        public Recipients(long[] msisdns)
        {
            foreach (long msisdn in msisdns)
                Items.Add(new Recipient { Msisdn = msisdn });
        }
    }

    public class Message
    {
        public string Id { get; set; }
        public string Originator { get; set; }
        public string Body { get; set; }
        public MessageType Type { get; set; } = MessageType.Sms;
        public DataEncoding Encoding { get; set; } = DataEncoding.Plain;
        public Hashtable TypeDetails { get; set; }
        public string Reference { get; set; }
        public string ReportUrl { get; set; }
        public Recipients Recipients { get; set; }

        public Message() { }

        public Message(string originator, string body, Recipients recipients, MessageOptionalArguments optionalArguments = null)
        {
            Originator = originator;
            Body = body;
            Recipients = recipients;
            if (optionalArguments == null)
                return;
            Type = optionalArguments.Type;
            Encoding = optionalArguments.Encoding;
            TypeDetails = optionalArguments.TypeDetails;
            Reference = optionalArguments.Reference;
            ReportUrl = optionalArguments.ReportUrl;
        }

        internal JObject ToJson()
        {
            var json = new JObject
            {
                ["originator"] = Originator,
                ["body"] = Body,
                ["recipients"] = new JArray(Recipients.Items.Select(r => r.Msisdn)),
                ["type"] = Type.ToString().ToLowerInvariant(),
                ["datacoding"] = Encoding.ToString().ToLowerInvariant(),
            };
            if (TypeDetails != null)
                json["typeDetails"] = JObject.FromObject(TypeDetails);
            if (Reference != null)
                json["reference"] = Reference;
            if (ReportUrl != null)
                json["reportUrl"] = ReportUrl;
            return json;
        }

        /// <summary>
        /// Only id, originator, body, reference and the recipient items are read back from the
        /// answer. Type, encoding, type details, report URL and the other fields the API returns
        /// keep their defaults here, unlike the real client, which fills the whole message from the
        /// response.
        /// </summary>
        internal static Message FromJson(JObject json)
        {
            var message = new Message
            {
                Id = (string)json["id"],
                Originator = (string)json["originator"],
                Body = (string)json["body"],
                Reference = (string)json["reference"],
                Recipients = new Recipients(),
            };
            if (json["recipients"]?["items"] is JArray items)
                foreach (JToken item in items)
                    message.Recipients.Items.Add(new Recipient
                    {
                        Msisdn = (long?)item["recipient"] ?? 0,
                        Status = ParseStatus((string)item["status"]),
                        StatusDatetime = (DateTime?)item["statusDatetime"],
                    });
            return message;
        }

        private static Recipient.RecipientStatus? ParseStatus(string status)
        {
            if (status == null)
                return null;
            if (Enum.TryParse(status.Replace("_", ""), true, out Recipient.RecipientStatus value))
                return value;
            return null;
        }

        public override string ToString()
        {
            var json = ToJson();
            json["id"] = Id;
            json["recipients"] = new JArray(Recipients.Items.Select(r => new JObject { ["recipient"] = r.Msisdn, ["status"] = r.Status?.ToString().ToLowerInvariant() }));
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}

namespace MessageBird.Utilities
{
    public static class ParameterValidator
    {
        public static void IsNotNullOrWhiteSpace(string param, string paramName)
        {
            if (string.IsNullOrWhiteSpace(param))
                throw new ArgumentException(paramName + " cannot be null, empty or only whitespace.", paramName);
        }

        public static void ContainsAtLeast<T>(T[] array, int n, string paramName)
        {
            if (array == null || array.Length < n)
                throw new ArgumentException(paramName + " must contain at least " + n + " element(s).", paramName);
        }

        public static void IsValidMessageType(MessageType messageType)
        {
            if (!Enum.IsDefined(typeof(MessageType), messageType))
                throw new ArgumentException("Unknown message type: " + messageType, "messageType");
        }
    }
}
