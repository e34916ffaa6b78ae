/*
 * Serializable registration state: a computer id, a serial string, a registered flag and a trial
 * day count, all with public get and set.
 */
using System.Runtime.Serialization;

namespace CyvaRix
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class RegistrationInfo
    {
        [DataMember]
        public string ComputerId { get; set; }
        [DataMember]
        public string Serial { get; set; }
        [DataMember]
        public bool Registered { get; set; }
        [DataMember]
        public int TrialDays { get; set; }
    }
}
