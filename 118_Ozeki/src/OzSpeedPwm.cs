/*
 * Speed holding its number exactly as given, without unit conversion, and marked Specified.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzSpeedPwm", Namespace = "Ozeki")]
    public class OzSpeedPwm : OzSpeed
    {
        public OzSpeedPwm(double val)
        {
            _val = val;
            State = Status.Specified;
        }
    }
}
