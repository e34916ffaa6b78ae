/*
 * Extends the generated SendSmsService client in two ways: it sends Basic credentials with the
 * first request, and it turns HTTP 500 answers from the SMSC into exceptions that carry the error
 * text.
 */
using Ozeki.SendSmsService;

namespace Ozeki {

    public class SendSmsAuth : SendSmsService.SendSmsService {
        public OzC_SMSSunrise Host;

        protected override System.Net.WebRequest GetWebRequest(System.Uri uri) {
            System.Net.WebRequest request = base.GetWebRequest(uri);

            if (this.PreAuthenticate) {
                // Takes the Basic credential for this URI from Credentials and sends it without
                // waiting for a challenge. For example, "user:pass" is UTF-8 encoded and Base64
                // gives "Basic dXNlcjpwYXNz".
                System.Net.NetworkCredential cred = Credentials.GetCredential(uri, "Basic");
                if (cred != null) {
                    var bytes = new System.Text.UTF8Encoding().GetBytes(cred.UserName + ":" + cred.Password);
                    request.Headers["Authorization"] = "Basic " + System.Convert.ToBase64String(bytes);
                } else {
                    throw new System.Exception("No network credentials specified");
                }
            }
            return request;
        }



        protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest request) {
            System.Net.WebResponse response = base.GetWebResponse(request);
            System.Net.HttpWebResponse resp = response as System.Net.HttpWebResponse;
            if (resp != null) {
                if (resp.StatusCode == System.Net.HttpStatusCode.InternalServerError) {
                    var reader = new System.IO.StreamReader(resp.GetResponseStream());
                    string received = reader.ReadToEnd();
                    reader.Close();

                    // The dot does not cross line breaks, so each tag pair must sit on one line. A
                    // body with <text>Invalid</text> and <variables>x</variables> yields
                    // "Invalid.x.".
                    var pattern = ".*<text>(.*?)</text>";
                    string text = string.Empty;

                    var match = System.Text.RegularExpressions.Regex.Match(received, pattern);
                    if (match.Success) {
                        text = text + match.Groups[1].ToString() + ".";
                    }

                    pattern = ".*<variables>(.*?)</variables>";
                    match = System.Text.RegularExpressions.Regex.Match(received, pattern);
                    if (match.Success) {
                        text = text + match.Groups[1].ToString() + ".";
                    }

                    if (!string.IsNullOrEmpty(text)) {
                        throw new System.Exception("Internal Server Error returned by SMSC: " + text);
                    }
                    // Any 500 ends in an exception even when neither tag is found; other status
                    // codes return the response unchanged.
                    throw new System.Exception("Internal Server Error returned by SMSC");

                }
            }
            return response;
        }
    }
}
