/*
 * Serves the chat login page and remembers, for each visitor IP address, which chat server that
 * visitor last chose. On each page request it first normalizes any submitted server into a URL and
 * writes it to a small text file. It then fills the page model's server field from a per-instance
 * cache, from that file, or from the built-in default. Only after that does it hand the request to
 * the base login page.
 */
using System.IO;

namespace Ozeki
{

    public class OzGPC_LoginForChat_Model : OzGPC_Login_Model
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
    }

    [OzA_Model(typeof(OzGPC_LoginForChat_Model), "LoginForChat.html")]
    public class OzGPC_LoginForChat : OzGPC_Login
    {
        /// <summary>
        /// Holds the server URL last saved or loaded. Once it is set, loadServer returns it without
        /// reading the file again.
        /// </summary>
        string preferredserver;
        OzGPC_LoginForChat_Model Model
        {
            get { return base.Model as OzGPC_LoginForChat_Model; }
        }
        public override void IndexB(OzHttpRequestParams r)
        {
            // Saving runs before loading, so a server that was just submitted is the one shown on
            // the returned page.
            saveServer(r);

            Model.UserWatermark = "email@address.com";
            loadServer(r);
            base.IndexB(r);
        }

        string getServerFilePath(OzHttpRequestParams r)
        {
            string dir = System.IO.Path.Combine(ZenbeNex.DataDir, "AppData", "Chat", "Clients");
            ZenbeNex.CreateDirIfNe(dir);

            var host = r.Session.VisitorIP;
            // There is one file per visitor IP, so visitors behind the same address share the
            // remembered server.
            var filename = "preferred_serverof_" + CyneTraStrings.ToFileName(host) + ".txt";
            return Path.Combine(dir, filename);
        }

        void saveServer(OzHttpRequestParams r)
        {
            if (!r.RequestParamList.ContainsKey("Server"))
                // This is not irregular, happens when we do not want to update, or set
                return;

            string s = r.RequestParamList["Server"];
            if (string.IsNullOrEmpty(s))
            {
                s = getDefaultServer();
                // The default is written back so that later readers of the request's Server
                // parameter see it instead of an empty value. This includes the chat
                // authentication provider's determineServer.
                r.RequestParamList["Server"] = s;
            }

            if (s.EndsWith("chathost.example"))
            {
                if (!s.StartsWith("https:"))
                    s = "https://" + s;

                s += "/ozeki/index.php";
            }
            else
                if (!s.StartsWith("http"))
                    s = "http://" + s;


            if (!s.EndsWith("index.php"))
                s = s + "/index.php";

            if (!s.StartsWith("http://") && !s.StartsWith("https://"))
                return;

            ZenbeNex.SaveFile(getServerFilePath(r), s);
            preferredserver = s;
        }

        string getDefaultServer()
        {
            return "defaultserver.example";
        }

        void loadServer(OzHttpRequestParams r)
        {
            if (!string.IsNullOrEmpty(preferredserver))
            {
                Model.Server = preferredserver;
                return;
            }

            var fn = getServerFilePath(r);
            string s = getDefaultServer();
            if (File.Exists(fn))
                s = ZenbeNex.ReadFileTrimmed(fn);
            preferredserver = s;
            Model.Server = s;
        }


    }
}
