using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Ozeki.Media
{
    /// <summary>
    /// This class implements the data structure for storing information about the capturing device.
    /// </summary>
    [DataContract(Name = "VideoDeviceInfo", Namespace = "Ozeki.Media")]
    public class VideoDeviceInfo
    {
        #region Properties

        /// <summary>
        /// DeviceID - ID of the capturing device.
        /// Assigned in the order of device enumeration.
        /// </summary>
        [DataMember]
        public int DeviceID
        {
            get;
            private set;
        } 
        
        /// <summary>
        /// Name - Name of the capturing device.
        /// </summary>
        [DataMember]
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Capabilities
        /// </summary>
        [DataMember]
        public List<VideoCapabilities> Capabilities
        {
            get;
            private set;
        }

        /// <summary>
        /// The DirectShow display name used to bind the source filter; it is the only field Equals
        /// compares.
        /// </summary>
        [DataMember]
        public string MonikerString
        {
            get;
            private set;
        }

        #endregion

        #region Constructor and Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">ID of the capturing device.</param>
        /// <param name="name">Name of the capturing device.</param>
        /// <param name="moniker">Moniker string of the capturing device.</param>
        /// <param name="capabilities">Capabilities of the capturing device.</param>
        public VideoDeviceInfo(int id, string name, string moniker, List<VideoCapabilities> capabilities)
        {
            DeviceID = id;
            Name = name;
            MonikerString = moniker;
            // The capabilities list is stored by reference, not copied.
            Capabilities = capabilities;
        }

        /// <summary>
        /// Overriden ToString() method
        /// </summary>
        /// <returns>String representing the class</returns>
        public override string ToString()
        {
            return Name + "_" + DeviceID.ToString();
        }

        /// <summary>
        /// Compares the moniker strings of 2 devices and returns a bool value;
        /// </summary>
        /// <param name="obj">Object to compare current object to</param>
        /// <returns>If 2 object are equal</returns>
        public override bool Equals(Object obj)
        {
            // Only the moniker strings are compared, so the same device from two enumerations is
            // equal even if the IDs differ.
            var a = obj as VideoDeviceInfo;
            if (a == null)
            {
                return false;
            }

            return MonikerString.Equals(a.MonikerString);
        }

        /// <summary>
        /// Returns a hash code based on the moniker string, consistent with Equals.
        /// </summary>
        /// <returns>Hash code of the moniker string</returns>
        public override int GetHashCode()
        {
            return MonikerString == null ? 0 : MonikerString.GetHashCode();
        }
        #endregion

    }
}
