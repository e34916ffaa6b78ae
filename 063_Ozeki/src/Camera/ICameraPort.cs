/*
 * One camera service port: whether it is enabled, its protocol, and its port numbers.
 */
using System;

namespace Ozeki.Camera
{
    public interface ICameraPort
    {
        bool Enabled { get; }
        CameraProtocolType Name { get; }
        Int32[] Port { get; }
        string ToString();
    }
}
