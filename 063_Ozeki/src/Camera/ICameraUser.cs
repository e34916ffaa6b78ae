/*
 * Read-only view of a camera account, giving its name and CameraUserLevel.
 */
using System;

namespace Ozeki.Camera
{
    public interface ICameraUser
    {
        String UserName { get; }
        CameraUserLevel UserLevel { get; }
        string ToString();
    }
}
