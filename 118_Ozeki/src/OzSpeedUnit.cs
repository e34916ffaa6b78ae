/*
 * Speed unit type whose only named unit is Hz, plus two public unit members.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = " OzSpeedUnit", Namespace = "Ozeki")]
    public class OzSpeedUnit : OzUnit
    {
        public OzUnit _ChangeUnit { get; set; }
        public OzTimeUnit.Name _TimeUnit;
        public enum Name
        {
            Hz
        }
    }
}
