using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// A numerical configuration form element for Modbus addresses.
    /// The legal address range is field between 0 and 247.
    /// Address 0 is a reserved address used for broadcast messages. 
    /// Address ranges from 1 to 247 may be used for devices.
    /// </summary>
    public class OzGPC_NumberPickerModbusAddress : OzGPC_NumberPickerInt
    {
        public const int BROADCAST_ADDR = 0;
        public const int MIN_ADDR = 1;
        public const int MAX_ADDR = 247;

        /// <summary>
        /// Parses the entered value as an integer address; on failure the broadcast address is returned.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // Parses as a double, then Convert.ToInt32 rounds, so "12.6" becomes 13.
            if (OzGPC_NumberPicker<double>.Parse(from, out to))
            {
                try
                {
                    to = Convert.ToInt32(to);
                    return true;
                }
                catch (OverflowException)
                {
                }
            }

            // If parsing or the int conversion fails, it returns false with the broadcast address 0.
            to = BROADCAST_ADDR;
            return false;
        }

        public override string ToHtmlString(int value)
        {
            return value.ToString();
        }

        /// <summary>
        /// The default and the minimum are both 1, and the maximum is 247.
        /// </summary>
        public OzGPC_NumberPickerModbusAddress() : base(string.Empty, MIN_ADDR, MIN_ADDR, MAX_ADDR)
        {
        }
    }
}
