/*
 * Checks a login against a RADIUS server. DoAuthenticate builds a client from Host, Port and
 * Secret and sends one Access-Request of service type Login with the username, password and
 * NasIpAddress. An accept logs the user in; no answer or any other packet is a failed logon. Any
 * exception on the way is caught and also becomes a failed logon. Every result passes through
 * CallOnAuthenticationResult before it is returned.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Checks the username and password with a RADIUS server (Access-Request, RFC 2865): an
    /// Access-Accept logs the user in, an Access-Reject refuses with the server's Reply-Message.
    /// </summary>
    [OzA_NiceTypeName("RADIUS Authentication", ShortName = "RADIUS")]
    [OzA_FormHeader(DescriptionLabel = "You can use a RADIUS server to authenticate users.")]
    [DataContract(Namespace = "Ozeki", Name = "OzAuthenticationProviderRADIUS")]
    public class OzAuthenticationProviderRADIUS : OzAuthenticationProvider
    {
        [DataMember]
        [OzA_Form("Host", Label = "RADIUS server", Order = 1, GroupBox = "RADIUS", TabPage = "General")]
        public string Host { get; set; } = "127.0.0.1";

        [DataMember]
        [OzA_Form("Port", Label = "Port", Order = 2, GroupBox = "RADIUS", TabPage = "General")]
        public int Port { get; set; } = 1812;

        [DataMember]
        [OzA_Form("Secret", Label = "Shared secret", Type = typeof(OzGPC_PasswordBox), Order = 3, GroupBox = "RADIUS", TabPage = "General")]
        public string Secret { get; set; }

        [DataMember]
        [OzA_Form("NasIpAddress", Label = "NAS IP address", Order = 4, GroupBox = "RADIUS", TabPage = "General")]
        public string NasIpAddress { get; set; } = "127.0.0.1";

        public OzAuthenticationProviderRADIUS() : base()
        {
            Name = ToString();
        }

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            OzAuthenticationResult res;
            try
            {
                var client = new OzRadiusClient(Host, Port, Secret);
                var response = client.Send(new OzRadiusAccessRequest(NasIpAddress, RadiusServiceType.Login, request.Username, request.Password, client));
                if (response == null)
                    res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "No answer from RADIUS server " + Host + ":" + Port);
                else if (response.Packet.Type == RadiusPacketType.AccessAccept)
                    res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                else
                {
                    // Any packet other than an accept is a refusal. Its Reply-Message attribute,
                    // when present, is decoded as UTF-8 and shown as the reason; otherwise a
                    // default text is used.
                    byte[] reply = response.Packet.GetAttribute(RadiusAttributeType.ReplyMessage)?.RawValue;
                    res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed,
                        reply == null ? "Invalid username or password" : Encoding.UTF8.GetString(reply));
                }
            }
            catch (Exception e)
            {
                // Errors from building the client or sending are not thrown to the caller; their
                // message is kept in the result.
                res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "RADIUS error. " + e.Message);
            }
            CallOnAuthenticationResult(res);
            return res;
        }

        protected override string GetDescription()
        {
            return Host + ":" + Port;
        }

        public override string ToString()
        {
            return "RADIUS authentication";
        }
    }
}
