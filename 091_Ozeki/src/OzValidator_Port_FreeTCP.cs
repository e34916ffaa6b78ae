/*
 * Accepts a port that passes OzValidator_Port and is not the local port of any active TCP
 * connection at the moment of the check.
 */
using System.Net.NetworkInformation;

namespace Ozeki
{
    public class OzValidator_Port_FreeTCP : OzValidator
    {
        public override string LongDescription { get { return "Please give a valid and free TCP port number to create the connection. Port number must be lower than 65535."; } }
        public override string ShortDescription { get { return "Bad port number"; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            OzValidator_Port portValidator = new OzValidator_Port();
            
            // The plain port check runs through IsValid, so its exceptions become false, and its
            // message replaces errorMessage.
            if (portValidator.IsValid(request, sender, param, out errorMessage))
            {
                // int.Parse only sees text the port check accepted, so the number lies between 0
                // and 65535.
                int myPort = int.Parse(param.ToString());
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

                TcpConnectionInformation[] tcpConnInfo = ipGlobalProperties.GetActiveTcpConnections();
                foreach (TcpConnectionInformation test in tcpConnInfo){
                    // For example, if a connection exists from local port 8080, "8080" fails.
                    if (test.LocalEndPoint.Port == myPort)
                    {
                        return false;
                    }

                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public OzValidator_Port_FreeTCP() { }
    }
}
