namespace Ozeki.Camera
{
    /// <summary>
    /// Enumerates the available types of cameras.
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// The values are explicit and must stay stable.
        /// </summary>
        USB = 0,
        IP = 1,
        RTSP = 2
    }
}
