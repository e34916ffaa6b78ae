using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// An input number picker for IP port numbers.
    /// </summary>
    public class OzGPC_PortEditor : OzGPC_NumberPicker<int>
    {
        /// <summary> Valid port range as text. </summary>
        public const string PORT_RANGE_STR = "1-65535";
        /// <summary>
        /// An input number picker for IP port numbers.
        /// </summary>
        public OzGPC_PortEditor() : base(string.Empty, min: 0, max: 65535, type: NumberPickerType.Integer)
        { }

        /// <summary>
        /// Rounds the same way as the int picker: 80.5 gives 80. The port range limits are enforced
        /// only by the HTML min and max attributes.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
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

            to = 0;
            return false;
        }

        public override string ToHtmlString(int value)
        {
            return value.ToString();
        }
    }
}
