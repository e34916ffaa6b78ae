/*
 * Exchanges WAP datagrams with one configured gateway over UDP, turning PDU strings into bytes and
 * logging each one in hex. sendOnly and sendAndReceive both go through send. send transmits the
 * datagram and, when asked, calls receive, which polls until a reply arrives or 15 seconds pass.
 * Failures are reported through MMSError and returned as false together with the message.
 * decodeName is a separate static helper that turns a hex string into text using a repeating
 * keyword.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using CyneTra;

namespace quareZo
    {
    public class WDP
        {
        private OzLogger fLogger;
        private MMSError error = null;
        private string setWAPGatewayIP = "";
        /// <summary>
        /// Replaced by the constructor argument; 9201 only stands until then.
        /// </summary>
        private int setWAPGatewayPort = 9201;
        /// <summary>
        /// Deadline used by receive; about 150 polls of 100 ms fit into it.
        /// </summary>
        private int timeOutMiliSec = 15000;

        /// <summary>
        /// The same UdpClient is used to send and to receive, so replies are read on the local port
        /// the request left from.
        /// </summary>
        private UdpClient udp = new UdpClient();

        public WDP(OzLogger logger, string WAPGatewayIP, int WAPGatewayPort)
            {
            setWAPGatewayIP = WAPGatewayIP;
            setWAPGatewayPort = WAPGatewayPort;
            fLogger = logger;
            error = new MMSError(fLogger);
            }


        /// <summary>
        /// The response is discarded, and no wait for a reply takes place.
        /// </summary>
        public bool sendOnly(string pdu, out string errorMessage)
            {
            string respData;
            return send(pdu, false, out respData, out errorMessage);
            }

        public bool sendAndReceive(string pdu, out string resp, out string errorMessage)
            {
            return send(pdu, true ,out resp, out errorMessage);
            }

        public bool send(string pdu, bool waitforresp, out string resp, out string errorMessage)
            {
            byte[] returnData = CyneTraStrings.StringToByteArray(pdu);

            try
                {
                // IPAddress.Parse throws on a malformed gateway address; the catch below turns
                // that into error 4303 with an empty response.
                IPEndPoint rep = new IPEndPoint(IPAddress.Parse(setWAPGatewayIP), setWAPGatewayPort);
                fLogger.Log("<--" + CyneTraStrings.ToHexString(pdu));
                udp.Send(returnData, pdu.Length, rep);
                }
            catch (Exception e)
                {
                resp = "";
                errorMessage = error.Report(4303, "MSG", e.Message);
                return false;
                }
		    // The reply is read only after the send has succeeded, so a send failure never waits
		    // out the timeout.
		    if(waitforresp)
			    {
				return( receive(out resp, out errorMessage) );
			    }
			else
			    {
				errorMessage="";
				resp = "";
				return(true);
			    }
            }

        /// <summary>
        /// Loops while nothing has arrived and the deadline is still ahead, sleeping 100 ms between
        /// polls; the first datagram ends the loop. On timeout it still returns true with an empty
        /// resp, so callers have to check resp.Length to detect that no reply came.
        /// </summary>
        public bool receive(out string resp, out string errorMessage)
            {
            resp = "";
            try
                {
                byte[] returnData;
                DateTime timeOut = DateTime.Now.AddMilliseconds(timeOutMiliSec);
			    IPEndPoint rep = new IPEndPoint(IPAddress.Parse(setWAPGatewayIP), setWAPGatewayPort);
				while( (resp.Length==0) && (timeOut>DateTime.Now) )
				    {
                    if (udp.Available > 0)
                        {
                        // Receive overwrites rep with the endpoint of the actual sender.
                        returnData = udp.Receive(ref rep);
                        resp = CyneTraStrings.ByteArrayToString(returnData);
                        fLogger.Log("-->" + CyneTraStrings.ToHexString(resp));
                        }
					if(resp.Length == 0)
					    System.Threading.Thread.Sleep(100);
				    }
                }
            catch(Exception e)
                {
                resp = "";
                errorMessage = error.Report(4304,"MSG", e.Message);
                return(false);
                }
            errorMessage = "";
            return(true);
            }

        /// <summary>
        /// Reduces offset modulo 12, then builds each output char as the hex-decoded char minus the
        /// keyword char at the same position (the keyword repeats) minus that offset, plus 30. For
        /// example, offset 12 becomes 0, so a decoded char of 150 against a keyword char of 100
        /// gives 150-100-0+30 = 80.
        /// </summary>
        public static string decodeName(int offset,string keyword, string todec)
            {
            int i;
            char k, c;

            StringBuilder result = new StringBuilder();
            string decded = CyneTraStrings.FromHexString(todec);


            offset = offset % 12;
            int len = decded.Length;
            for (i = 0; i < len; i++)
                {
                k = keyword[i % keyword.Length];
                c = (char)(decded[i] - k - offset + 30);
                result.Append(c);
                }
            return result.ToString();
            }        

        }
    }
