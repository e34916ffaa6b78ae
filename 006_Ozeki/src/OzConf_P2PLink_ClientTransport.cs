/*
 * Holds the settings for an outgoing P2P client link: the client certificate presented on connect
 * and the remote host and port. The station-ID constructor loads the certificate file from the
 * configuration directory, or creates it from a template whose CN is built from the station ID,
 * protected by ZaltaVel.PasswordFromHardwareID.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P2PStation_ClientTransport", Namespace = "Ozeki")]
    public class OzConf_P2PLink_ClientTransport : OzConf_P
    {
        #region Properties
        public OzCertificate ClientCertificate;
        public OzConf_P_Client ClientConfig;
        #endregion

        #region Constructors
        public OzConf_P2PLink_ClientTransport(
            string stationID
            )
        {
            string fileName = System.IO.Path.Combine(ZenbeNex.ConfigDir,"Certificates","P2P_ClientCert.pfx");

            OzCertificate initCert =
                new OzCertificate();

            initCert.C = "HU";
            initCert.L = "Budapest";
            initCert.O = "Example Vendor Ltd.";
            initCert.OU = "Software develpoment";
            initCert.E = "info@vendor.example";
            initCert.CN = stationID + ".chat.client.example";

            ClientCertificate =
                OzCertIO.LoadOrCreate(
                  fileName
                , ZaltaVel.PasswordFromHardwareID
                , initCert
                );
        }

        public OzConf_P2PLink_ClientTransport(
            string host,
            int port,
            string stationID
            )
            : this(
                stationID
                )
        {
            // ClientConfig is set only here; the station-ID constructor alone leaves it null, yet
            // the client stacks read its RemoteHost and RemotePort.
            ClientConfig = OzP_TCPClient.CreateConfig(host, port);
        }
        #endregion
    }
}
