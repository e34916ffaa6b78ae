/*
 * Downloads the ECB 90-day reference-rate history through OzWebRequestExecutor, decodes the
 * buffered bytes to a string and deserializes it into an OzECB_Envelope. Failures in the download
 * or in the parsing are caught and turn into a null result, so callers of GetHistory must check
 * for null.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace Ozeki
{
    public static class OzCurrencyExchangeResolver_ECB
    {
        private static OzECB_Envelope RequestToECB()
        {
            string responseXml = string.Empty;
            using (MemoryStream ms = new MemoryStream())
            {
                try
                {
                    WebRequest webRequest = WebRequest.Create("http://www.ecb.europa.eu/stats/eurofxref/eurofxref-hist-90d.xml");
                    // The whole response body is copied into memory before decoding.
                    OzWebRequestExecutor.Instance.ExecuteRequest(webRequest).GetResponseStream().CopyTo(ms);
                    byte[] bytes = ms.ToArray();
                    responseXml = Encoding.Default.GetString(bytes);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // Parsing runs after the stream block; an empty or malformed response throws in
            // Deserialize and returns null here.
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(OzECB_Envelope));
                OzECB_Envelope envelope;
                using (TextReader reader = new StringReader(responseXml))
                {
                    envelope = (OzECB_Envelope)xmlSerializer.Deserialize(reader);
                }
                return envelope;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static OzECB_Envelope GetHistory()
        {
            return RequestToECB();
        }
    }
}
