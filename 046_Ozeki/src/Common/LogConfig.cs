using Ozeki;

namespace Ozeki.Common
{
    /// <summary>
    /// Log level settings for the different log categories
    /// </summary>
    public class LogConfig
    {
        /// <summary>
        /// Log level of network messages
        /// </summary>
        public LogLevel NetworkLogLevel { get; set; }

        /// <summary>
        /// Log level of SIP messages
        /// </summary>
        public LogLevel SIPLogLevel { get; set; }

        /// <summary>
        /// Log level of RTP messages
        /// </summary>
        public LogLevel RTPLogLevel { get; set; }

        /// <summary>
        /// Log level of NAT messages
        /// </summary>
        public LogLevel NATLogLevel { get; set; }

        /// <summary>
        /// Log level of media messages
        /// </summary>
        public LogLevel MediaLogLevel { get; set; }

        /// <summary>
        /// Log level of media gateway messages
        /// </summary>
        public LogLevel MediaGatewayLogLevel { get; set; }

        /// <summary>
        /// Log level of call messages
        /// </summary>
        public LogLevel CallLogLevel { get; set; }

        /// <summary>
        /// Log level of PBX messages
        /// </summary>
        public LogLevel PBXLogLevel { get; set; }

        /// <summary>
        /// Log level of IP camera messages
        /// </summary>
        public LogLevel IPCameraLogLevel { get; set; }

        /// <summary>
        /// Log level of RTSP messages
        /// </summary>
        public LogLevel RTSPLogLevel { get; set; }

        /// <summary>
        /// True if logging is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Creates an enabled log config
        /// </summary>
        public LogConfig()
        {
            // Category levels are not set here and stay at the LogLevel default value; only
            // Enabled is switched on.
            Enabled = true;
        }

        /// <summary>
        /// Creates an enabled log config using the same level for every category
        /// </summary>
        /// <param name="logLevel">Log level</param>
        public LogConfig(LogLevel logLevel) : this()
        {
            // Logger.LoggingNeeded picks one of these by event code range: 10000–19999 network,
            // 20000–29999 RTP, 30000–39999 SIP, and so on in steps of 10000, up to RTSP at
            // 100000–109999.
            NetworkLogLevel = logLevel;
            SIPLogLevel = logLevel;
            RTPLogLevel = logLevel;
            NATLogLevel = logLevel;
            MediaLogLevel = logLevel;
            MediaGatewayLogLevel = logLevel;
            CallLogLevel = logLevel;
            PBXLogLevel = logLevel;
            IPCameraLogLevel = logLevel;
            RTSPLogLevel = logLevel;
        }
    }
}
