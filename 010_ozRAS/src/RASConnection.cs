using System;
using System.Text;
using System.Threading;

using Microsoft.Win32;

using CyneTra;

namespace ozRAS
{
    /// <summary>
    /// RAS Connection class
    /// </summary>
    public class RASConnection
    {
        #region constants and variables

        // for Windows Vista / XP & 7
        private const bool   DEFAULTGW_OFF=false;														// No Default Gateway ARG.  
        /// <summary>
        /// Neither default-gateway constant is read anywhere in this class.
        /// </summary>
        private const bool   DEFAULTGW_ON=true;															//    Default Gateway is ON ARG.

        public string setAPN;				// apn for provider e.g. 'orangeinternet' 
        public string setPPPDialstring;		// value to send in by PPPDialstring
        public string setPPPUserName;		// username to login to the providers GPRS network
        public string setPPPPassword;       // password to login to the providers GPRS network
        public string setModemPort;         // COM port the modem is connected to
        public string setPhoneBookFileName; // phonebook file
        public string IPAddressFromDHCP;	// the IP address assigned to us by the service provider
        
        private string WapGwIp;
        bool fConnected;
        /// <summary>
        /// This only reflects the last dial outcome seen by onDialNotify. It is not reset by
        /// Disconnect.
        /// </summary>
        public bool Connected
        {
            get
            {
                return fConnected;
            }
        }


        #endregion

        /// <summary>
        /// The dial callback sets this event on connect or on any error. openGPRSConnection waits
        /// on it.
        /// </summary>
        public ManualResetEvent connectionPhaseComplete = new ManualResetEvent(false);
        public RASError error;

        // constructor
        public RASConnection(OzLogger logger)
        {
            error = new RASError(logger);
        }

        /// <summary>
        /// Finalizer (removes the route to the WAP gateway)
        /// </summary>
        ~RASConnection()
        {
            // This only runs if routeThroughThisConnection stored a plain address, so no arbitrary
            // text reaches the route command.
            if (!isValidIPAddress(WapGwIp))
                return;

            System.Diagnostics.Process p;
            p = new System.Diagnostics.Process();

            p.StartInfo.UseShellExecute = false;									//	DONT use the shell however
            p.StartInfo.FileName = "route";											//	Run the route command
            p.StartInfo.Arguments = "delete " + WapGwIp;
            p.StartInfo.RedirectStandardOutput = true;								//	Redirect the output
            p.StartInfo.StandardOutputEncoding = System.Text.Encoding.ASCII;		//	ASCII not UTF-8		
            // The process is started without waiting for it or reading its output.
            p.Start();	
        }

        private RasDialFunc1 onEventFunc;
        IntPtr connection;
        public bool openGPRSConnection(out string errorMessage)
        {
            // Cleared first so that a failure anywhere below leaves Connected false.
            fConnected = false;		// reset
            errorMessage = "";

            string phoneBookFileName = setPhoneBookFileName;

            // open the specified modme port, query it then close it..
            RASModem modem = new RASModem(error.Logger);
            // Each modem step returns on the first failure, and errorMessage is filled in by the
            // failing call.
            if (!modem.openModemOnPort(setModemPort, out errorMessage))
                return (false);

            // set the init string Hotbird modems use AT+CGDCONT=0
            if (!modem.setModemInitString("AT+CGDCONT=1,\"IP\",\"" + setAPN + "\"", out errorMessage))
                return (false);

            // query the modem
            modem.setModemDialString(setPPPDialstring);
            // 4252 logs which modem, port and speed are used before dialling.
            error.Report(4252, "MODEMNAME", modem.friendlyName,
                "PORT", modem.portName,
                "SPEED", modem.portSpeed);


            // create a phonebook file using the friendly name of the modem
            if (!modem.createPhoneBookFile(phoneBookFileName, out errorMessage))
                return (false);

            // reset
            connectionPhaseComplete.Reset();
            // blocks on success of this call, the rasdialcallback function must close the thread
            if (!dial(phoneBookFileName, setPPPUserName, setPPPPassword, out errorMessage))
                return (false);

            // Waits up to 60 seconds for the callback. The Reset before dial makes sure a signal
            // left over from an earlier attempt cannot satisfy this wait.
            if (!connectionPhaseComplete.WaitOne(60000, true))
            {
                errorMessage = error.Report(4209);
                Disconnect();
                fConnected = false;
                return (false);
            }

            // The event also fires on dial errors, so being signalled alone does not mean the
            // connection is up.
            if (!fConnected)
            {
                errorMessage = error.Report(4210);
                Disconnect();
                return (false);
            }


            // Get the assigned IP address
            if(!Ras.getRasIP(connection, out IPAddressFromDHCP, out errorMessage))
                return (false);

            return (true);

        }

        /// <summary>
        /// route all traffic destined for the WAP gateway through the GPRS connection
        /// </summary>
        public bool routeThroughThisConnection(string wapgwip, out string errorMessage)
        {
            // Stored before any checks so the finalizer can delete the host route later.
            WapGwIp = wapgwip;					// store for later on in case we are closing

            #region windows header.... so this work on a windows machine as well

            IPRoute iprcli = new IPRoute();
            iprcli.ipAddRoute(wapgwip, "255.255.255.255", IPAddressFromDHCP, out errorMessage);

            // Both values must round-trip as plain addresses before they are put into the command
            // line.
            if (isValidIPAddress(wapgwip) && isValidIPAddress(IPAddressFromDHCP))
            {
                System.Diagnostics.Process p;
                p = new System.Diagnostics.Process();

                p.StartInfo.UseShellExecute = false;									//	DONT use the shell however
                p.StartInfo.FileName = "route";											//	Run the route command
                p.StartInfo.Arguments = "add " + wapgwip + " mask 255.255.255.255 " + IPAddressFromDHCP;
                p.StartInfo.RedirectStandardOutput = true;								//	Redirect the output
                p.StartInfo.StandardOutputEncoding = System.Text.Encoding.ASCII;		//	ASCII not UTF-8		
                p.Start();
            }
            #endregion

            // Success depends only on the message from ipAddRoute. The outcome of the route
            // command is not checked.
            if (errorMessage.Length==0)
                return (true);
            return (false);
        }

        /// <summary>
        /// true if the value is a plain IP address that is safe to pass to the route command
        /// </summary>
        private static bool isValidIPAddress(string value)
        {
            System.Net.IPAddress parsed;
            // TryParse accepts short forms such as "1.2". Comparing the text after the round trip
            // rejects any value whose canonical form differs from the input.
            if (string.IsNullOrEmpty(value) || !System.Net.IPAddress.TryParse(value, out parsed))
                return (false);
            // Rejecting spaces keeps the value to a single argument of the route command.
            return (parsed.ToString() == value.Trim() && value.IndexOf(' ') < 0);
        }

        #region Method name: dial(char* LPCTSTR szRASEntryName, char *GPRSUserName, char *GPRSPassWord)
        /// <summary>
        /// Dial a specified RAS connectoid using the username and password from the provider
        /// </summary>
        /// <param name="setPhoneBookFileName">the phonebook file holding the RAS entry</param>
        public bool dial(string setPhoneBookFileName, string setPPPUserName, string setPPPPassword, out string errorMessage)
        {
            try
            {
                errorMessage = "";
                // The handle must be zero on entry for RasDial to create a new connection.
                connection = System.IntPtr.Zero;
                

                Ras.RASDIALPARAMS param = new Ras.RASDIALPARAMS();
                param.szEntryName = "MMS";							// I dunno the effect this name has, it doesn't seem to
                                                                    // have to match the name in the phonebook file.
                param.szUserName = setPPPUserName;                  // login into the GPRS network of this users name
                param.szPassword = setPPPPassword;                  // password for the GPRS connection
                // This is the fixed packet-data dial string for context 1, matching the CGDCONT=1
                // init string set in openGPRSConnection.
                param.szPhoneNumber = "*99***1#";                   // for PCMCIA cards fixed to the ISP's CID1 connection

                // The delegate is held in a field so the garbage collector cannot collect it while
                // RAS is still calling back into it.
                onEventFunc = new RasDialFunc1(onDialNotify);

                connection = System.IntPtr.Zero;

                // Passing a callback makes RasDial return right away. The outcome arrives later
                // through onDialNotify.
                uint retval = Ras.RasDial(null, setPhoneBookFileName,
                    param, 1, onEventFunc, ref connection);

                // A nonzero return means dialling never started, so the callback will not signal
                // the event.
                if (retval != 0)
                {
                    StringBuilder msg = new StringBuilder(256);
                    Ras.RasGetErrorString(retval, msg, 256);
                    errorMessage = msg.ToString();
                    return (false);
                }

                                            
                return (true);
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return (false);
            }
        }
        #endregion

        #region Method name: Disconnect()
        /// <summary>
        /// Disconnect a connection
        /// </summary>
        public bool Disconnect()
        {
            string errorMessage;
            return (Disconnect(out errorMessage));
        }

        public bool Disconnect(out string errorMessage)
        {
            try
            {
                // If dial never succeeded, connection may still be zero here.
                Ras.RasHangUp(connection);
                // Waits a fixed one second after the hang-up call before reporting success.
                Thread.Sleep(1000);
                errorMessage = "";
                return (true);
            }
            catch (Exception e)
            {
                errorMessage = error.Report(4208, "MSG", e.Message);
                return (false);
            }
        }
        #endregion

        #region Method name: onDialNotify
        /// <summary>
        /// This call back receives the events from RASDial
        /// </summary>
        /// <param name="hrasconn">Handle to the RAS connection that this event is being reported on</param>
        /// <param name="unMsg">Event type; in this case, RASDIALEVENT</param>
        /// <param name="rascs">PPP event code</param>
        /// <param name="dwError">If 0, indicates that the nodePPP event is successful, not is this case if TRUE, the hrasconn parameter is valid.</param>
        /// <param name="dwExtendedError">ClosePhase,ThisPhaseFailed,ClientLasNServerPackets</param>
        private void onDialNotify(IntPtr hrasconn, uint unMsg, Ras.RASCONNSTATE rascs, uint dwError, uint dwExtendedError)
        {
            string translate = Ras.translateRasCallBack(unMsg, rascs, dwError);

            error.Report(4251,
                            "CODE", ((int)rascs).ToString(),
                            "MSG", translate);

            // Connected is the only state that marks success, and setting the event releases the
            // wait in openGPRSConnection.
            if (rascs == Ras.RASCONNSTATE.RASCS_Connected)
            {
                fConnected = true;
                connectionPhaseComplete.Set();
            }

            // A nonzero error in any state ends the attempt. This check runs after the Connected
            // check, so an error overrides a success reported in the same call.
            if (dwError!=0)
            {
                fConnected = false;
                connectionPhaseComplete.Set();
            }

        }
        #endregion
    }

}
