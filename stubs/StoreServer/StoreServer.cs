// Stand-in of a store server (the HTTP server a store client of the Store app, folders 080 and 123,
// downloads from). It does the store's part on 127.0.0.1, taking the request from the query:
//  - a=Download&Content=Certificate: the store's certificate as a JSON array of PEM strings. The
//    certificate is made here at start (self-signed), so it is not signed by the maker's root: a
//    store client keeps it only when the store is set as a "Test store" (its own setting for a
//    developer's store server); any other store drops it and lists nothing.
//  - a=Download&Content=PartList: the product list, a JSON array of product infos (Name, Version,
//    Product, Title, ShortDesc, Size, MD5, InstallPageURL).
//  - a=InstallPage&Name=..&Version=..: the product's install page (the client adds contentOnly=true),
//    plain HTML made from the product's own Title and ShortDesc in the form the client cuts: the
//    part between "<!-- Product info start -->" and "<!-- Product info end -->", the install button
//    between its own markers (the client puts its own there), the version as "1.0.0" (the client
//    writes the product's version in its place).
//  - anything else (product packages, update checks): 404; it holds no packages, so nothing of it
//    can be installed.
// Each request's query is kept in Requests.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace StoreServer
{
    public class StoreServerStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string certificatePem;
        private readonly List<Dictionary<string, object>> products = new List<Dictionary<string, object>>();

        public List<string> Requests { get; } = new List<string>();
        public string Url { get; }

        /// <param name="port">the port on 127.0.0.1 (0: a free one)</param>
        public StoreServerStandIn(int port = 0)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Store stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                    certificatePem = cert.ExportCertificatePem();
            }
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>A product of the list.</summary>
        public void AddProduct(string name, string version, string title, string shortDesc)
        {
            products.Add(new Dictionary<string, object>
            {
                ["Name"] = name, ["Version"] = version, ["Product"] = true, ["Title"] = title,
                ["ShortDesc"] = shortDesc, ["Size"] = 1024, ["MD5"] = "00000000000000000000000000000000",
                ["InstallPageURL"] = Url + "?a=InstallPage&Name=" + Uri.EscapeDataString(name) + "&Version=" + Uri.EscapeDataString(version),
            });
        }

        /// <summary>The install page of the product of that name and version (null: no such product).</summary>
        private string InstallPage(string name, string version)
        {
            var product = products.Find(p => (string)p["Name"] == name && (string)p["Version"] == version);
            if (product == null) return null;
            string title = WebUtility.HtmlEncode((string)product["Title"]);
            return "<html><head><title>" + title + "</title></head><body>\n" +
                "<!-- Product info start -->\n" +
                "<h1>" + title + "</h1>\n" +
                "<p>" + WebUtility.HtmlEncode(name) + " v1.0.0</p>\n" +
                "<p>" + WebUtility.HtmlEncode((string)product["ShortDesc"]) + "</p>\n" +
                "<!-- Install button start --><p>Install it from the Store app.</p><!-- Install button end -->\n" +
                "<!-- Product info end -->\n" +
                "</body></html>\n";
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                try { Answer(context); }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string a = context.Request.QueryString["a"], content = context.Request.QueryString["Content"];
            lock (Requests) Requests.Add(context.Request.Url.Query);
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
            string body = null;
            if (a == "Download" && content == "Certificate")
                body = JsonSerializer.Serialize(new[] { certificatePem });
            else if (a == "Download" && content == "PartList")
                body = JsonSerializer.Serialize(products);
            else if (a == "InstallPage")
                body = InstallPage(context.Request.QueryString["Name"], context.Request.QueryString["Version"]);
            context.Response.StatusCode = body == null ? 404 : 200;
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
            context.Response.ContentType = body == null ? "text/plain" : a == "InstallPage" ? "text/html" : "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
