namespace Ozeki
{
    /// <summary>
    /// Marks a connection that holds a camera.
    /// </summary>
    public interface IOzCameraConnection
    {
    }
}
