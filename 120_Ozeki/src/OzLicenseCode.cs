using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A stored license: its serial number and activation code. The activation code reads
    /// "PRODUCT;LIMITS;HARDWARE LETTERS;HARDWARE HASH;SIGNATURE", where LIMITS are "CODE:VALUE"
    /// pairs separated by ',' and the pair "P:yyyy.MM.dd." gives the last day of the license. The
    /// signature is checked by OzValidator_License, not here.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("License code")]
    [DataContract(Name = "OzLicenseCode", Namespace = "Ozeki")]
    public class OzLicenseCode : OzManagedItem
    {
        private string _activationCode;

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string ActivationCode
        {
            get { return _activationCode; }
            set
            {
                _activationCode = value;
                Parse(value);
            }
        }

        [DataMember]
        public OzLicenseState State { get; set; }

        public string ProductCode { get; private set; }

        public Dictionary<string, string> Limitations { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// The last day the license is valid, or null for one without a time limit.
        /// </summary>
        public DateTime? ValidUntil { get; private set; }

        public bool IsTrial
        {
            get { return SerialNumber != null && SerialNumber.IndexOf("TRIAL", StringComparison.OrdinalIgnoreCase) >= 0; }
        }

        public bool IsExpired
        {
            get { return ValidUntil.HasValue && ValidUntil.Value.Date < OzDateTime.Now.Date; }
        }

        /// <summary>
        /// Reads the product code, the limits and the end date from an activation code. A code
        /// that is empty or cut short leaves the parts it lacks unset.
        /// </summary>
        public void Parse(string activationCode)
        {
            ProductCode = null;
            ValidUntil = null;
            Limitations = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(activationCode)) return;

            string[] parts = activationCode.Split(';');
            ProductCode = parts[0];
            if (parts.Length < 2) return;

            foreach (string pair in parts[1].Split(','))
            {
                int colon = pair.IndexOf(':');
                if (colon <= 0) continue;
                string code = pair.Substring(0, colon).Trim();
                string value = pair.Substring(colon + 1).Trim();
                Limitations[code] = value;

                if (code == "P" && DateTime.TryParseExact(value.TrimEnd('.'), "yyyy.MM.dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime until))
                {
                    ValidUntil = until;
                }
            }
        }

        public OzLicenseInfo ToLicenseInfo()
        {
            return new OzLicenseInfo { SerialNumber = SerialNumber, ActivationCode = ActivationCode };
        }

        /// <summary>
        /// The serial number with all but its first group and last four characters masked, e.g.
        /// "OZK-12345-67890" gives "OZK-*****-*7890".
        /// </summary>
        public static string ConvertSerialNumberToProtected(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber)) return string.Empty;
            int keepFront = serialNumber.IndexOf('-') + 1;
            int keepBack = Math.Min(4, serialNumber.Length - keepFront);
            char[] chars = serialNumber.ToCharArray();
            for (int i = keepFront; i < chars.Length - keepBack; i++)
            {
                if (chars[i] != '-') chars[i] = '*';
            }
            return new string(chars);
        }

        public override string ToString()
        {
            return ConvertSerialNumberToProtected(SerialNumber);
        }
    }
}
