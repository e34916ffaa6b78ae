/*
 * Wraps a single byte, Get, as a connection state, with nine named byte constants from 0 to 8. The
 * implicit conversion from byte is the only way Get is set, and it is how the constants become
 * states, for example the return values in FromString. GetString and FromString translate between
 * bytes and labels, GetIcon picks an image per state, and CompareTo orders states by byte value.
 * The operator overloads compare states with each other, with OzDesiredConnectionState and with
 * plain bytes.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Represents the state of the connection. Supports the following states (Connecting, Connected, Disconnecting, Disconnected, Undefined/Unknown) Use the get string method to 
    /// interpret the meaning of the underlying type name.
    /// </summary>
    [DataContract(Name = "OzConnectionStateType", Namespace = "Ozeki")]
    public struct OzConnectionState : IOzEnumLabelProvider, IComparable
    {
        #region IOzEnumLabelProvider Members

        /// <summary>
        /// The states are byte constants rather than instances, so they can serve as case labels in
        /// a switch on Get and turn into OzConnectionState through the implicit conversion.
        /// </summary>
        [OzA_NiceTypeName("Disconnected")]
        [OzA_Icon("OzOffline.png")]
        public const byte Disconnected = 0;

        [OzA_NiceTypeName("Connected")]
        [OzA_Icon("OzOnline.svg")]
        public const byte Connected = 1;

        [OzA_NiceTypeName("Connecting")]
        [OzA_Icon("OzOffline.png")]
        public const byte Connecting = 2;

        [OzA_NiceTypeName("Disconnecting")]
        [OzA_Icon("OzOffline.png")]
        public const byte Disconnecting = 3;

        [OzA_NiceTypeName("Unknown")]
        [OzA_Icon("OzOffline.png")]
        public const byte Unknown = 4;

        /// <summary>
        /// Presence of a chat user who is online: away from the computer, busy.
        /// </summary>
        [OzA_NiceTypeName("Away")]
        [OzA_Icon("OzOffline.png")]
        public const byte Away = 5;

        [OzA_NiceTypeName("Busy")]
        [OzA_Icon("OzOffline.png")]
        public const byte Busy = 6;

        /// <summary>
        /// Up, but with a problem to look at (e.g. a registration that is being redirected).
        /// </summary>
        [OzA_NiceTypeName("Warning")]
        [OzA_Icon("OzOffline.png")]
        public const byte Warning = 7;

        /// <summary>
        /// A wanted state: the item is no longer needed and is not to be connected again.
        /// </summary>
        [OzA_NiceTypeName("Removed")]
        [OzA_Icon("OzOffline.png")]
        public const byte Removed = 8;
        
        /// <summary>
        /// Only the implicit conversion assigns this; a default or new OzConnectionState has Get 0
        /// and therefore reads as Disconnected.
        /// </summary>
        [DataMember]
        public byte Get { get;private set; }

        public override string ToString()
        {
            return GetString;
        }

        public string GetString
        {
            get
            {
                switch (Get)
                {
                    case OzConnectionState.Disconnected:
                        return "Disconnected";
                    case OzConnectionState.Connected:
                        return "Connected";
                    case OzConnectionState.Connecting:
                        return "Connecting";
                    case OzConnectionState.Disconnecting:
                        return "Disconnecting";
                    case OzConnectionState.Unknown:
                        return "Unknown";
                    case OzConnectionState.Away:
                        return "Away";
                    case OzConnectionState.Busy:
                        return "Busy";
                    case OzConnectionState.Warning:
                        return "Warning";
                    case OzConnectionState.Removed:
                        return "Removed";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Takes a string and creates the corresponding OzConnectionState
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static OzConnectionState FromString(string str)
        {
            // Exact, case-sensitive match on the labels GetString returns; any other text,
            // including null or "connected", falls to Disconnected. So FromString(s.GetString)
            // gives back s for bytes 0 to 8, while a state holding byte 9 comes back as
            // Disconnected.
            switch (str)
            {
                case "Disconnected":
                    return OzConnectionState.Disconnected;
                case "Connected":
                    return OzConnectionState.Connected;
                case "Connecting":
                    return OzConnectionState.Connecting;
                case "Disconnecting":
                    return OzConnectionState.Disconnecting;
                case "Unknown":
                    return OzConnectionState.Unknown;
                case "Away":
                    return OzConnectionState.Away;
                case "Busy":
                    return OzConnectionState.Busy;
                case "Warning":
                    return OzConnectionState.Warning;
                case "Removed":
                    return OzConnectionState.Removed;
                default:
                    return OzConnectionState.Disconnected;
            }
        }
        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders by raw byte, not by meaning: Connected (1) sorts before Connecting (2) and
        /// Unknown (4). The unboxing cast throws InvalidCastException for another type and
        /// NullReferenceException for null.
        /// </summary>
        public int CompareTo(object obj)
        {
            byte _byte = Get;
            byte _object = ((OzConnectionState)obj).Get;
            return _byte.CompareTo(_object);
        }

        #endregion

        public string GetIcon
        {
            get
            {
                // Only Connected gets the online image, matching the OzA_Icon attributes on the
                // constants; every other defined state uses the offline image.
                switch (Get)
                {
                    case OzConnectionState.Disconnected:
                        return "OzOffline.png";
                    case OzConnectionState.Connected:
                        return "OzOnline.svg";
                    case OzConnectionState.Connecting:
                        return "OzOffline.png";
                    case OzConnectionState.Disconnecting:
                        return "OzOffline.png";
                    case OzConnectionState.Unknown:
                    case OzConnectionState.Away:
                    case OzConnectionState.Busy:
                    case OzConnectionState.Warning:
                    case OzConnectionState.Removed:
                        return "OzOffline.png";
                    default:
                        return string.Empty;
                }
            }
        }

        #region Operator overloads for the types OzConnectionStateType, OzDesiredConnectionStateType & byte
        public static bool operator ==(OzConnectionState c1, OzConnectionState c2)
        {
            return c1.Get == c2.Get;
        }

        public static bool operator !=(OzConnectionState c1, OzConnectionState c2)
        {
            return c1.Get != c2.Get;
        }

        /// <summary>
        /// The desired-state constants use the same bytes, 0 for Disconnected and 1 for Connected.
        /// A Connected state therefore equals a Connected desired state, while Connecting (2)
        /// equals no desired value.
        /// </summary>
        public static bool operator ==(OzConnectionState c1, OzDesiredConnectionState c2)
        {
            return c1.Get == c2.Get;
        }

        public static bool operator !=(OzConnectionState c1, OzDesiredConnectionState c2)
        {
            return c1.Get != c2.Get;
        }

        /// <summary>
        /// These byte overloads let a state be compared directly with a constant, as in conn ==
        /// OzConnectionState.Connected, without converting the constant first.
        /// </summary>
        public static bool operator ==(OzConnectionState c1, byte c2)
        {
            return c1.Get == c2;
        }

        public static bool operator !=(OzConnectionState c1, byte c2)
        {
            return c1.Get != c2;
        }

        public static bool operator ==(byte c1, OzConnectionState c2)
        {
            return c1 == c2.Get;
        }

        public static bool operator !=(byte c1, OzConnectionState c2)
        {
            return c1 != c2.Get;
        }
        #endregion

        /// <summary>
        /// Accepts any byte without checking it, so values above 8 are possible and produce empty
        /// labels and icons.
        /// </summary>
        public static implicit operator OzConnectionState(byte otherType)
        {
            OzConnectionState convertedType = new OzConnectionState();
            convertedType.Get = otherType;
            return convertedType;
        }
    }
}
