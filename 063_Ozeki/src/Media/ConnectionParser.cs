using Ozeki.Camera;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Ozeki.Media
{
    /// <summary>
    /// Class for parsing an URL to a device and backward.
    /// </summary>
    public static class ConnectionParser
    {
        /// <summary>
        /// Converts a URL into an ICamera.
        /// </summary>
        /// <param name="connectionString">URL that will be used as data for an ICamera.</param>
        /// <returns>ICamera that has been created.</returns>
        public static ICamera ParseToCamera(string connectionString)
        {
            // Null or empty input yields null.
            if (!string.IsNullOrEmpty(connectionString))
            {


                string connection = connectionString;
                string filter;

                // uri for devices with usb
                if (connection.StartsWith("usb://"))
                {
                    string deviceConnection = connection.Replace("usb://", string.Empty);

                    int id = 0;

                    filter = "DeviceId=";
                    string deviceId = GetValue(filter, deviceConnection);

                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        // A missing or unparsable DeviceId leaves id at 0, which then has to match
                        // a device whose ID is 0.
                        int.TryParse(deviceId, out id);
                    }


                    filter = "Name=";
                    string name = GetValue(filter, deviceConnection);

                    // A match needs both ID and name to be equal. No match gives null. Two
                    // attached devices with the same ID and name make SingleOrDefault throw.
                    VideoDeviceInfo selectedInfo = WebCameraFactory.GetDevices().SingleOrDefault(item => item.DeviceID == id && item.Name == name);

                    if (selectedInfo == null)
                    {
                        return null;
                    }

                    return WebCameraFactory.GetDevice(selectedInfo);
                }

                // uri for cameras that has ipaddress
                string protocol = string.Empty;
                // If neither prefix is present, protocol stays empty and the host lookup below
                // takes the text before the first ';'.
                if (connection.StartsWith("rtsp://"))
                {
                    protocol = "rtsp://";
                }
                else if (connection.StartsWith("http://"))
                {
                    protocol = "http://";
                }

                string host = GetValue(protocol, connection);

                filter = "Username=";
                string username = GetValue(filter, connection);

                filter = "Password=";
                string password = GetValue(filter, connection);

                filter = "Transport=";

                // If Transport is missing or not a valid name, transport keeps the enum's default
                // value.
                Enum.TryParse(GetValue(filter, connection), out CameraTransportType transport);

                return null;

            }//end if
            return null;

        }//end method

        /// <summary>
        /// Gets the ip address that is used to connect to the camera.
        /// </summary>
        /// <param name="connection">Uri with host.</param>
        /// <returns></returns>
        private static string GetHost(string connection)
        {
            int end = 0;

            // looks until the next ";".
            for (int i = 0; i < connection.Length; i++)
            {
                if (connection[i].ToString(CultureInfo.InvariantCulture) == ";")
                {
                    break;
                }
                end++;
            }

            return connection.Substring(0, end);
        }

        /// <summary>
        /// Gets the value that is connected to the specific filter(username, password).
        /// </summary>
        /// <param name="filter">The key for the value.</param>
        /// <param name="connection">The connection where the filter should be.</param>
        /// <returns>Returns the filter's value as string or <see cref="string.Empty"/> if the filter not found in uri.</returns>
        private static string GetValue(string filter, string connection)
        {
            //validate the filter(username, password)
            if (connection.Contains(filter))
            {
                int start = 0;

                //rtsp starts the uri. This is just a placeholder for the parser that the first element is filtered.
                if (filter != "rtsp://")
                {
                    // Only the first occurrence of the key counts. The value runs from just after
                    // the key to the next ';' or to the end of the string. For example,
                    // "DeviceId=2;Name=Cam;" with "Name=" gives "Cam".
                    start = connection.IndexOf(filter, StringComparison.Ordinal) + filter.Length;
                }

                int end = start;
                //Seek from the starting index while not the end of connection.
                for (int i = end; i < connection.Length; i++)
                {
                    if (connection[i].ToString(CultureInfo.InvariantCulture) == ";")
                    {
                        break;
                    }
                    end++;
                }//end for
                return connection.Substring(start, end - start);
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts ICamera into the uri.
        /// </summary>
        /// <param name="camera">The <see cref="ICamera"/> that will be converted to string.</param>
        /// <returns>URI that has been converted from <see cref="ICamera"/>.</returns>
        public static string ParseToString(ICamera camera)
        {
            if (camera is IWebCamera)
            {
                // ICamera object is a WebCamera
                IWebCamera webCamera = camera as IWebCamera;
                // convert it as an IWebCamera
                StringBuilder sb = new StringBuilder();
                sb.Append("usb://");
                sb.Append("DeviceId=" + webCamera.DeviceID + ";");
                sb.Append("Name=" + webCamera.DeviceName + ";");

                return sb.ToString();
            }
            // Cameras that are not web cameras yield an empty string.
            return string.Empty;
        }
    }
}
