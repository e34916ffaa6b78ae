namespace Ozeki.Camera
{
    /// <summary>
    /// Enumerates the standard RTSP methods.
    /// </summary>
    public enum RtspMethod 
    {
        /// <summary>
        /// UNKNOWN is 0 so an unparsed method stays at the default. The other members count up from
        /// 1 in the order they are listed.
        /// </summary>
        UNKNOWN = 0,
        ANNOUNCE, DESCRIBE, REDIRECT, OPTIONS,
        SETUP, GET_PARAMETER, SET_PARAMETER,
        PLAY, PLAY_NOTIFY, PAUSE, RECORD, TEARDOWN
    }
}
