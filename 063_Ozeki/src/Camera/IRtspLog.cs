using System.Collections.Generic;

namespace Ozeki.Camera
{
    /// <summary>
    /// Provides functions for RTSP packets.
    /// </summary>
    public interface IRtspLog
    {
        /// <summary>
        /// Gets or sets the value which indicates if logging is enabled or disabled.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Returns list of heads made of log packets.
        /// </summary>
        List<Ozeki.OzLogMessage> GetHeads();
    }
}
