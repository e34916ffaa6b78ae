/*
 * Command-line tool that fetches a URL and can save the response. The first argument is a URL
 * template in which ${HARDWAREID} and ${STATIONID} are replaced by generated identifiers. The
 * result must be an absolute http or https URI. A GET is sent unless -post is present, in which
 * case the query string becomes a form-encoded body. -o names an output file and -pname overrides
 * the product name used in the station ID. Each failing stage exits with its own negative code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DalraVel;
using System.Web;
using System.IO;

namespace DalraVel {
    class Program {
        const string VAR_HW_ID = "${HARDWAREID}";
        const string VAR_STATION_ID = "${STATIONID}";
        /// <summary>
        /// This is the HttpClient timeout. The outer wait adds a third of it, giving 8000 ms, so
        /// the client's own timeout normally fires first.
        /// </summary>
        const int REQ_TIMEOUT_IN_MS = 6000;
        const int ERROR_INVALID_URI = -1;
        const int ERROR_REQUEST_FAIL = -2;
        const int ERROR_FILE_WRITE_FAIL = -3;
        static List<string> _args;

        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        static extern int ShowWindow(int Handle, int showState);

        /// <summary>
        /// 获取当前命令窗口的句柄
        /// </summary>
        /// <returns>返回句柄</returns>
        [DllImport("kernel32.dll", EntryPoint = "GetConsoleWindow")]
        public static extern int GetConsoleWindow();

        static void Main(string[] args) {
            // With no arguments the program returns at once with exit code 0.
            if (args.Length == 0) return;
            _args = new List<string>(args);
            
            // On Windows the console is hidden before any output, so the printed lines are not
            // shown on screen, though they can still be redirected.
            RunSilent();

            PrintArgs();

            Uri uriResult;
            // Exit codes: -1 for an invalid URI, -2 for a failed or timed-out request, -3 for a
            // failed file write. Success falls through with 0.
            if (!TryCreateValidUri(out uriResult)) {
                Environment.Exit(ERROR_INVALID_URI);
            }

            string resp;
            if (!TryDoRequest(uriResult, out resp)) {
                Environment.Exit(ERROR_REQUEST_FAIL);
            }

            if (!TryWriteContentToFile(resp)) {
                Environment.Exit(ERROR_FILE_WRITE_FAIL);
            }
        }

        private static bool TryDoRequest(Uri uri, out string resp) {
            resp = string.Empty;
            try {
                Task<string> task;
                if (_args.Contains("-post")) {
                    string url = uri.AbsoluteUri;
                    int eqLen = url.IndexOf('?');
                    if (eqLen == -1) return false;
                    string baseUri = url.Substring(0, eqLen);
                    string querystring = url.Substring(eqLen + 1, url.Length - eqLen - 1);
                    task = DoPostRequest(new Uri(baseUri), querystring);
                }
                else {
                    task = DoGetRequest(uri);
                }
                // Waits at most 8000 ms. An unfinished task is left running and the request counts
                // as failed.
                task.Wait(REQ_TIMEOUT_IN_MS + REQ_TIMEOUT_IN_MS / 3);
                if (!task.IsCompleted) return false;
                // For a faulted task, Result throws an AggregateException, which the catch below
                // turns into false.
                resp = task.Result;
                Console.WriteLine("Response received: " + resp);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        private static async Task<string> DoPostRequest(Uri uri, string queryString) {
            using (var client = new System.Net.Http.HttpClient()) {
                client.Timeout = TimeSpan.FromMilliseconds(REQ_TIMEOUT_IN_MS);
                var requestUri = uri.AbsoluteUri;

                Console.WriteLine("POST request: " + requestUri + " [" + queryString + "]");

                // The query is parsed into pairs, so values are URL-decoded before
                // FormUrlEncodedContent encodes them again for the body.
                List<KeyValuePair<string, string>> nameValueCollection = GetFormUrlEncodedContent(queryString);

                System.Net.Http.FormUrlEncodedContent content = new System.Net.Http.FormUrlEncodedContent(nameValueCollection);

                var response = await client.PostAsync(requestUri, content);
                return await response.Content.ReadAsStringAsync();
            }
        }

        private static async Task<string> DoGetRequest(Uri uri) {
            using (var client = new System.Net.Http.HttpClient()) {
                client.Timeout = TimeSpan.FromMilliseconds(REQ_TIMEOUT_IN_MS);
                Console.WriteLine("GET request: " + uri.AbsoluteUri);

                // GetStringAsync throws on a non-success status, so HTTP errors fail the GET path.
                // The POST path returns the body whatever the status.
                return await client.GetStringAsync(uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Without -o, or with -o as the last argument, there is nothing to write and the result
        /// counts as success. Missing directories are created, and an existing file is overwritten.
        /// </summary>
        private static bool TryWriteContentToFile(string content) {
            string filePath;
            if (!TryGetArgValue("-o", out filePath)) {
                return true;
            }
            try {
                // Relative paths resolve against the current working directory.
                string fullFilePath = Path.GetFullPath(filePath);
                string fullDirectoryPath = Path.GetDirectoryName(fullFilePath);
                if (!Directory.Exists(fullDirectoryPath)) {
                    Directory.CreateDirectory(fullDirectoryPath);
                }
                Console.WriteLine("Writing response to file: " + fullFilePath);
                File.WriteAllText(fullFilePath, content);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        private static bool TryCreateValidUri(out Uri uri)
        {
            // The hardware ID token is replaced before the station ID token. Each replacement
            // generates its ID only when its token is present.
            if (!Uri.TryCreate(ReplaceStationID(ReplaceHWID(_args[0])), UriKind.Absolute, out uri)) {
                return false;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first access to OzHardware.Instance runs every hardware component query.
        /// </summary>
        private static string ReplaceHWID(string input) {
            if (!input.Contains(VAR_HW_ID)) {
                return input;
            }
            Console.WriteLine("Generating Hardware ID...");
            string hwId = OzHardware.Instance.ID;
            Console.WriteLine("Hardware ID: " + hwId);
            return input.Replace(VAR_HW_ID, hwId);
        }

        private static string ReplaceStationID(string input)
        {
            if (!input.Contains(VAR_STATION_ID))
            {
                return input;
            }
            Console.WriteLine("Generating Station ID...");
            OzFeatureMyComputer ofmc = new OzFeatureMyComputer();
            string pName;
            if (TryGetArgValue("-pname", out pName))
            {
                ofmc.ProductName = pName;
            }
            string stationID = ofmc.StationID;
            Console.WriteLine("Station ID: " + stationID);
            // HtmlEncode leaves this token unchanged because it contains no characters that need
            // escaping, so the plain token is what gets replaced.
            return input.Replace(HttpUtility.HtmlEncode(VAR_STATION_ID), stationID);
        }

        /// <summary>
        /// The value is the argument right after the first occurrence of the name. For ["url",
        /// "-o", "out.txt"], "-o" gives "out.txt", while a trailing "-o" returns false.
        /// </summary>
        private static bool TryGetArgValue(string argName, out string argValue) {
            argValue = string.Empty;
            int argIndex = _args.IndexOf(argName);
            if (argIndex == -1) {
                return false;
            }
            // The list needs at least argIndex + 2 elements for a following value to exist.
            if (_args.Count < (argIndex + 1 + 1)) {
                return false;
            }
            argValue = _args[argIndex + 1];
            return true;
        }

        private static List<KeyValuePair<string, string>> GetFormUrlEncodedContent(string queryString)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            var nameValueCollection = HttpUtility.ParseQueryString(queryString);
            foreach (var key in nameValueCollection) {
                result.Add(new KeyValuePair<string, string>((string)key, nameValueCollection[(string)key]));
            }
            return result;
        }

        private static void PrintArgs()
        {
            Console.WriteLine(string.Join(" ", _args));
        }

        private static void RunSilent() {
            if (!CyneTraWindows.IsRunningOnWindows()) {
                return;
            }
            // Hides the window of the current console by passing its handle to ShowWindow with
            // SW_HIDE.
            ShowWindow(GetConsoleWindow(), SW_HIDE);
        }
    }
}
