/*
 * Accepts a port that passes OzValidator_Port and on which no UDP listener is active when checked.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace Ozeki
{
    public class OzValidator_Port_FreeUDP : OzValidator
    {
        public override string LongDescription { get { return "Please give a valid and free UDP port number to create the connection."; } }
        public override string ShortDescription { get { return "Bad port number"; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            // ToString runs before the port check, so a null param throws here, and the outer
            // IsValid turns that into false.
            string value = param.ToString();
            OzValidator_Port portValidator = new OzValidator_Port();

            if (portValidator.IsValid(request, sender, param, out errorMessage))
            {
                int myPort = int.Parse(value);
                // The count of listeners on that port must be zero; any match, such as a listener
                // on 5060 when checking "5060", rejects the value.
                return
                IPGlobalProperties.GetIPGlobalProperties()
                .GetActiveUdpListeners().Where(p => p.Port == myPort).Count() == 0;
            }
            else
            {
                return false;
            }
        }

        public OzValidator_Port_FreeUDP() { }
    }
}
