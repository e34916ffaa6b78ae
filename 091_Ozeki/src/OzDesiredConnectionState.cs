/*
 * A two-valued counterpart of OzConnectionState. Its byte Get is set only through the implicit
 * conversion from byte, and it has labels and icons for 0 (Disconnected) and 1 (Connected), plus
 * equality operators against itself, OzConnectionState and bytes. Unlike OzConnectionState it has
 * no FromString, no CompareTo and no data contract attributes.
 */
namespace Ozeki
{
    /// <summary>
    /// Represents the desired connection state. Only has two values: connected or disconnected
    /// </summary>
    public struct OzDesiredConnectionState : IOzEnumLabelProvider
    {
        #region IOzEnumLabelProvider Members

        [OzA_NiceTypeName("Connected")]
        public const byte Connected = 1;

        [OzA_NiceTypeName("Disconnected")]
        public const byte Disconnected = 0;

        /// <summary>
        /// A default value has Get 0, which reads as Disconnected. Any byte above 1 can still be
        /// stored and yields an empty label and icon.
        /// </summary>
        public byte Get { get; private set; }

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
                    case OzDesiredConnectionState.Disconnected:
                        return "Disconnected";
                    case OzDesiredConnectionState.Connected:
                        return "Connected";
                    default:
                        return "";
                }
            }
        }
        #endregion

        public string GetIcon
        {
            get
            {
                switch (Get)
                {
                    case OzDesiredConnectionState.Disconnected:
                        return "OzOffline.png";
                    case OzDesiredConnectionState.Connected:
                        return "OzOnline.svg";
                    default:
                        return "";
                }
            }
        }

        #region Operator overloadings
        public static bool operator ==(OzDesiredConnectionState c1, OzDesiredConnectionState c2)
        {
            return c1.Get == c2.Get;
        }

        public static bool operator !=(OzDesiredConnectionState c1, OzDesiredConnectionState c2)
        {
            return c1.Get != c2.Get;
        }

        /// <summary>
        /// Compares raw bytes, so only the OzConnectionState values 0 and 1 can ever match; a
        /// Connecting state is unequal to both desired values.
        /// </summary>
        public static bool operator ==(OzDesiredConnectionState c1, OzConnectionState c2)
        {
            return c1.Get == c2.Get;
        }

        public static bool operator !=(OzDesiredConnectionState c1, OzConnectionState c2)
        {
            return c1.Get != c2.Get;
        }

        public static bool operator ==(OzDesiredConnectionState c1, byte c2)
        {
            return c1.Get == c2;
        }

        public static bool operator !=(OzDesiredConnectionState c1, byte c2)
        {
            return c1.Get != c2;
        }

        public static bool operator ==(byte c1, OzDesiredConnectionState c2)
        {
            return c1 == c2.Get;
        }

        public static bool operator !=(byte c1, OzDesiredConnectionState c2)
        {
            return c1 != c2.Get;
        }
        #endregion

        /// <summary>
        /// Accepts any byte unchecked; this conversion is what turns the Connected and Disconnected
        /// constants into struct values.
        /// </summary>
        public static implicit operator OzDesiredConnectionState(byte otherType)
        {
            OzDesiredConnectionState convertedType = new OzDesiredConnectionState();
            convertedType.Get = otherType;
            return convertedType;
        }
    }
}
