namespace Ozeki
{
/// <summary>
/// Creates an OzGPC_NumberPicker that can parse decimal number.
/// Gives back double value with its .Value property.
/// </summary>
    public class OzGPC_NumberPickerDouble : OzGPC_NumberPicker<double>
    {
        /// <summary>
        /// Creates an OzGPC_NumberPicker that can parse decimal number.
        /// </summary>
        public OzGPC_NumberPickerDouble() : this(string.Empty) { }

        /// <summary>
        /// Creates an OzGPC_NumberPicker that can parse decimal number with the given numeric limits.
        /// </summary>
        /// <param name="min"> Minimal numeric value. </param>
        /// <param name="max"> Maximal numeric value. </param>
        public OzGPC_NumberPickerDouble(double min, double max) : this(min, min, max)
        { }

        /// <summary>
        /// Creates an OzGPC_NumberPicker that can parse decimal number with the given numeric limits.
        /// </summary>
        /// <param name="value"> Initial numeric value. </param>
        /// <param name="min"> Minimal numeric value. </param>
        /// <param name="max"> Maximal numeric value. </param>
        public OzGPC_NumberPickerDouble(double value, double min, double max) : this(string.Empty, value, min, max)
        { }

        /// <summary>
        /// Creates an OzGPC_NumberPicker that can parse decimal number with the given name and the given numeric limits.
        /// </summary>
        /// <param name="name"> Name of the OzGPC_NumberPicker. </param>
        /// <param name="value"> Initial numeric value. </param>
        /// <param name="min"> Minimal numeric value. </param>
        /// <param name="max"> Maximal numeric value. </param>
        public OzGPC_NumberPickerDouble(string name, double value = 0, double min = int.MinValue, double max = int.MaxValue) : base(name, value, min, max, NumberPickerType.Double)
        {
        }
    }
}
