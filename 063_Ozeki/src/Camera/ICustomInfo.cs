namespace Ozeki.Camera
{
    /// <summary>
    /// Represents the custom information element of a DeviceInfo.
    /// </summary>
    public interface ICustomInfo
    {
        /// <summary>Gets the name of custom info part.</summary>
        string Name { get; }

        /// <summary>Gets the value of custom info.</summary>
        string Value { get; }

        /// <summary>Gets the scope filter of the name and value custom info property.</summary>
        ///<remarks>
        /// The constants defined in the onvif database for scopes (http://www.onvif.org/Documents/Application_notes.aspx) :
        /// <list type="bullet">
        /// <item>onvif://www.onvif.org/location</item>
        /// <item>onvif://www.onvif.org/hardware</item>
        /// <item>onvif://www.onvif.org/name</item>
        /// <item>onvif://www.onvif.org/Profile/Streaming</item>
        /// <item>onvif://www.onvif.org/type</item>
        /// <item>onvif://www.onvif.org/Profile/Streaming/G726</item>
        /// <item>onvif://www.onvif.org/Profile/G/Recording</item>
        /// <item>onvif://www.onvif.org/Profile/Streaming/RTSP-WebSocket</item>
        /// <item>onvif://www.onvif.org/Profile/M/Metadata</item>
        /// <item>onvif://www.onvif.org/Profile/Conformant</item>
        /// <item>onvif://www.onvif.org/Profile/Streaming/G711</item>
        /// <item>onvif://www.onvif.org/Profile/C/ControlOnly</item>
        /// <item>onvif://www.onvif.org/Profile/Q/QuickInstall</item>
        /// </list>
        ///</remarks>
        string Scope { get; }
    }
}
