using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// What is posted to a computer's cluster service: its address and the message (JSON) of the
    /// request body.
    /// </summary>
    public class OzPostData
    {
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public string Message { get; set; }

        public OzPostData(string ipAddress, int port, string message = "")
        {
            IPAddress = ipAddress;
            Port = port;
            Message = message;
        }

        public string Url(NameValueCollection queryString)
        {
            StringBuilder url = new StringBuilder("http://" + IPAddress + ":" + Port + "/");
            if (queryString != null)
            {
                string separator = "?";
                foreach (string key in queryString.AllKeys)
                {
                    url.Append(separator + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(queryString[key] ?? ""));
                    separator = "&";
                }
            }
            return url.ToString();
        }
    }

    /// <summary>
    /// Posts to the cluster service of another computer.
    /// </summary>
    public static class OzClusterHttpClient
    {
        /// <summary>
        /// Seconds a request may take when the caller gives no timeout.
        /// </summary>
        public const int DefaultTimeoutInSec = 5;

        public static bool Post(OzClusterComputer computer, OzPostData data, out string details)
        {
            return Post(computer, data, null, out details);
        }

        /// <summary>
        /// Posts the data's message to the computer with the query string; true when it answers
        /// with a success status. details holds the answer or the error.
        /// </summary>
        public static bool Post(OzClusterComputer computer, OzPostData data, NameValueCollection queryString, out string details, int timeoutInSec = 0)
        {
            try
            {
                using (OzClusterWebClient client = new OzClusterWebClient())
                {
                    client.TimeoutInSec = timeoutInSec > 0 ? timeoutInSec : DefaultTimeoutInSec;
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    details = client.UploadString(data.Url(queryString), "POST", data.Message ?? "");
                    return true;
                }
            }
            catch (Exception ex)
            {
                details = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Uploads the file named by the query string's path to the computer. isIOError tells that
        /// the file could not be read here.
        /// </summary>
        public static bool PostFile(OzClusterComputer computer, OzPostData data, NameValueCollection queryString, out string error, out bool isIOError)
        {
            error = null;
            isIOError = false;
            string path = queryString[OzClusterManager.CLUSTER_MESSAGE_SYNC_PATH];
            byte[] content;
            try
            {
                content = File.ReadAllBytes(path);
            }
            catch (Exception ex)
            {
                isIOError = true;
                error = ex.Message;
                return false;
            }

            string boundary = "----OzCluster" + Guid.NewGuid().ToString("N");
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(path) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            byte[] body = new byte[head.Length + content.Length + tail.Length];
            Buffer.BlockCopy(head, 0, body, 0, head.Length);
            Buffer.BlockCopy(content, 0, body, head.Length, content.Length);
            Buffer.BlockCopy(tail, 0, body, head.Length + content.Length, tail.Length);
            try
            {
                using (OzClusterWebClient client = new OzClusterWebClient())
                {
                    client.TimeoutInSec = DefaultTimeoutInSec;
                    client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                    client.UploadData(data.Url(queryString), "POST", body);
                    return true;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
