using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Creates an OzGPC_NumberPicker that can parse only integer number.
    /// Gives back integer value with its .Value property.
    /// </summary>
    [OzA_NiceTypeName("Number picker")]
    [OzA_SelectableInput(typeof(int))]
    public class OzGPC_NumberPickerInt : OzGPC_NumberPicker<int>
    {
        /// <summary>
        /// Creates an OzGPC_NumberPicker that can parse only integer number.
        /// </summary>
        public OzGPC_NumberPickerInt() : this(string.Empty)
        { }

        /// <summary>
        ///  Creates an OzGPC_NumberPicker that can parse only integer number with the given numeric limits.
        /// </summary>
        /// <param name="min"> Minimal numeric value. </param>
        /// <param name="max"> Maximal numeric value. </param>
        public OzGPC_NumberPickerInt(int min, int max) : this(min, min, max)
        {}

        /// <summary>
        /// Creates an OzGPC_NumberPicker that can parse only integer number with the given numeric limits.
        /// </summary>
        /// <param name="value"> Initial numeric value. </param>
        /// <param name="min"> Minimal numeric value. </param>
        /// <param name="max"> Maximal numeric value. </param>
        public OzGPC_NumberPickerInt(int value, int min, int max) : this(string.Empty, value, min, max)
        {}

        /// <summary>
        /// Creates an OzGPC_NumberPicker that can parse only integer number with the given name and the given numeric limits.
        /// </summary>
        /// <param name="name"> Name of the OzGPC_NumberPicker. </param>
        /// <param name="value"> Initial numeric value. </param>
        /// <param name="min"> Minimal numeric value. </param>
        /// <param name="max"> Maximal numeric value. </param>
        public OzGPC_NumberPickerInt(string name, int value = 0, int min = int.MinValue, int max = int.MaxValue) : base(name, value, min, max, NumberPickerType.Integer)
        {
        }

        /// <summary>
        /// Accepts decimal text and rounds it with Convert.ToInt32, which rounds half to even: 2.5
        /// gives 2 and 3.5 gives 4. Values outside the int range or non-finite values return false.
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

        /// <summary>
        /// Uses the invariant culture so the rendered number never contains culture-specific
        /// characters.
        /// </summary>
        public override string ToHtmlString(int value)
        {
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void SetValue(object value)
        {
            base.SetValue(value);
        }
    }
}
