/*
 * Opens a password-authenticated SSH connection and a remote port forward, so connections to
 * RemotePortToListenOn on the remote host's loopback reach LocalPortToForwardTo on this machine's
 * loopback. Open creates the client and port that Close later stops, so Close needs a successful
 * Open first. Client errors after opening are passed on to OnDisconected subscribers as exception
 * text.
 */
using System;
using Renci.SshNet;
using Renci.SshNet.Common;
using System.Net;
using Ozeki.Libs.Rex;
    
namespace Ozeki
{
    public class OzSSHTunnel : OzManagedItem
    {
        public string RemoteHost;
        public uint RemotePortToListenOn;
        public string RemoteUser;
        public string RemotePassword;
        public uint LocalPortToForwardTo;

        private SshClient client;
        private ForwardedPortRemote port;

        public bool Open(out string errorMessage)
        {
            errorMessage = "";

            // Each Open builds a fresh client from the current field values.
            client = new SshClient(RemoteHost, RemoteUser, RemotePassword);

            try
            {
                client.Connect();
            }
            catch (Exception e)
            {
                errorMessage = "Could not setup ssh connection to proxy. " + e.Message;
                return false;
            }


            // Both ends are loopback, so the remote side listens only locally and forwarded
            // traffic goes to a local service.
            IPAddress ipRemote = IPAddress.Parse("127.0.0.1");
            IPAddress ipHost = IPAddress.Parse("127.0.0.1");
            port = new ForwardedPortRemote(ipRemote, RemotePortToListenOn, ipHost, LocalPortToForwardTo);

            port.Exception += Port_Exception;
            client.AddForwardedPort(port);
            client.ErrorOccurred += Client_ErrorOccurred;

            try
            {
                port.Start();
            }
            catch (Exception e)
            {
                // If the forward cannot start, the handlers are detached and the connection
                // dropped before reporting, so no half-open tunnel is kept.
                port.Exception -= Port_Exception;
                client.ErrorOccurred -= Client_ErrorOccurred;
                client.Disconnect();
                errorMessage = e.Message;
                return false;
            }

            return true;
        }

        private void Client_ErrorOccurred(object sender, ExceptionEventArgs e)
        {
            CallOnDisconnected(e.Exception.ToString());
        }

        private void Port_Exception(object sender, ExceptionEventArgs e)
        {
        }

        public void Close()
        {
            port.Exception -= Port_Exception;
            port.Stop();
            client.ErrorOccurred -= Client_ErrorOccurred;
            client.Disconnect();
        }


        public event EventHandler<OzEventArgs<string>> OnDisconected;
        private void CallOnDisconnected(string errorMessage)
        {
            OnDisconected.Raise(this, new OzEventArgs<string>(errorMessage));
        }       
    }
}
