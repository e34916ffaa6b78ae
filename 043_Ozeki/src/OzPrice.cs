using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An amount of money in a currency (e.g. "EUR", 10.5). A price made with no values is zero
    /// with no currency.
    /// </summary>
    [DataContract(Name = "OzPrice", Namespace = "Ozeki")]
    public class OzPrice
    {
        [DataMember]
        public string Currency;

        [DataMember]
        public double Value;

        public OzPrice()
        {
        }

        public OzPrice(string currency, double value)
        {
            Currency = currency;
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString("0.00", CultureInfo.InvariantCulture) + " " + Currency;
        }
    }
}
