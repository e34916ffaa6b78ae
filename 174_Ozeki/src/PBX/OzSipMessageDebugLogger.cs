using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
	/// <summary>
	/// Class SIP Message Debug Logger.
	/// </summary>
	public class OzSipMessageDebugLogger : ISIPMessageManipulator
	{
        /// <summary>
        /// The shared source is used whenever a caller passes a null logger.
        /// </summary>
        private static OzLogSource _logSource;

        static OzSipMessageDebugLogger()
        {
            _logSource = OzLogSource.Create("SIPMessageDebugLogger");
        }

	    // Control sip message log status
        private static bool siplogEnabled;


        /// <summary>
		/// Initializes a new instance of the <see cref="OzSipMessageDebugLogger"/> class.
		/// </summary>
		public OzSipMessageDebugLogger()
		{
            // The flag is static, so constructing any instance turns logging on for every caller
            // of the static Log methods. Before the first instance exists, both methods log
            // nothing. No code in this class sets the flag back to false.
            siplogEnabled = true;
		}

		/// <summary>
		/// See:<see cref="ISIPMessageManipulator.ModifyIncomingMessage"/>
		/// </summary>
		/// <param name="incomingMessageInfo"></param>
		/// <returns></returns>
		public string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo)
		{
			// All three manipulator hooks return null. This class only logs, through its static
			// methods.
			return null;
		}

		/// <summary>
		/// See:<see cref="ISIPMessageManipulator.ModifyOutgoingMessage"/>
		/// </summary>
		/// <param name="outgoingMessageInfo"></param>
		/// <returns></returns>
		public string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo)
		{
			return null;
		}

		/// <summary>
		/// See:<see cref="ISIPMessageManipulator.PrepareAdditionalHeaders"/>
		/// </summary>
		/// <param name="outgoingMessageInfo"></param>
		/// <returns></returns>
		public System.Collections.Generic.IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo)
		{
			return null;
		}

		/// <summary>
		/// The statement logs a sent SIP message
		/// </summary>
        public static void LogSentMessage(OzLogSource logger, string sipMessage, Endpoint remoteEndpoint)
		{

            // sipMessage must not be null, because it is trimmed below. Whitespace-only messages,
            // such as CRLF keep-alive pings, are skipped.
            if (!siplogEnabled)
            {
                return;
            }

            //If trim of the sip message has only emty character then we are not interested in it then retutn
            if (sipMessage.Trim() == "")
            {
                return;
            }

            // A null logger falls back to the shared SIPMessageDebugLogger source.
            OzLogSource l = logger;
            if (l == null)
            {
                l = _logSource;
            }

            //If the remote sdress and port has been provided
            if (remoteEndpoint != null)
            {
                //Get IP address
                string remoteIpAddress = string.Format("{0}:{1}", remoteEndpoint.Address, remoteEndpoint.Port);

                //Log sent message
                OzLogger.Log(l, LogLevel.Information, "SIP message sent to: " + remoteIpAddress + "; " + remoteEndpoint.Transport.ToString() + "; Message: '" + sipMessage + "'");
            }
            else
            {
                // Without an endpoint, neither the address nor the transport appears in the entry.
                OzLogger.Log(l, LogLevel.Information, "SIP message sent: '" + sipMessage + "'");
            }

			
		}


        /// <summary>
        /// The stament log a received sip message
        /// </summary>
        public static void LogReceivedMessage(OzLogSource logger, string sipMessage, Endpoint remoteEndpoint)
		{
            //Skip if log siplogEnabled is not set
            if( !siplogEnabled )
            {
                // Same rules as LogSentMessage: nothing is logged until an instance exists, and
                // sipMessage must not be null.
                return;
            }

            //If sip messasge is empty, then retutn
			if (sipMessage.Trim() == "")
			{
				return;
			}

            // A null logger falls back to the shared source.
            OzLogSource l = logger;
            if (l == null)
            {
                l = _logSource;
            }

            //If the are port and ip address has been provided
			if (remoteEndpoint != null)
			{
			    //Get the cimlete remote IP address
                string remoteIpAddress = string.Format("{0}:{1}", remoteEndpoint.Address, remoteEndpoint.Port);

                //Log the received message
			    OzLogger.Log(l, LogLevel.Information, "SIP message received from: " + remoteIpAddress + "; " + remoteEndpoint.Transport.ToString() + "; Message: '" + sipMessage + "'");
                
			}
			else
			{
			    OzLogger.Log(l, LogLevel.Information, "SIP message received: '" + sipMessage + "'");
			}

		}

    }
}
