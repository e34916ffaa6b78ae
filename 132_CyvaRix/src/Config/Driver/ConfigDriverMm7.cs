/*
 * Holds the MM7 MMS connection's settings as a data contract; fields serialize under their own
 * names and ConfigName ties each to the key its driver reads, so the two names are kept
 * separately.
 */
using System.Runtime.Serialization;
using CyvaRix.Config.Types;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the MM7 MMS connection ("MM7MMS"); the keys are the ones its driver reads.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverMm7 : ConfigDriver
    {
        [DataMember]
        [ConfigName("MM7ListenerUrl")]
        public string ListenerUrl;

        [DataMember]
        [ConfigName("MM7SubmitURL")]
        public string SubmitUrl;

        [DataMember]
        [ConfigName("VASID")]
        public string VasId;

        [DataMember]
        [ConfigName("VASPID")]
        public string VaspId;

        [DataMember]
        [ConfigName("ServiceCode")]
        public string ServiceCode;

        [DataMember]
        [ConfigName("LinkedID")]
        public string LinkedId;

        [DataMember]
        [ConfigName("useSimpleNumberFormat")]
        public bool UseSimpleNumberFormat;

        /// <summary>
        /// CustomXml uses the all-capitals key CUSTOMXML.
        /// </summary>
        [DataMember]
        [ConfigName("CUSTOMXML")]
        public string CustomXml;

        /// <summary>
        /// Version and Schema are stored under MMSVersion and MM7schema, names that do not follow
        /// the fields.
        /// </summary>
        [DataMember]
        [ConfigName("MMSVersion")]
        public MmsVersion Version;

        [DataMember]
        [ConfigName("MM7schema")]
        public Mm7Schema Schema;

        [DataMember]
        [ConfigName("HTTPUserName")]
        public string HttpUserName;

        /// <summary>
        /// HttpPassword is stored under PasswordHTTP, with the words reversed.
        /// </summary>
        [DataMember]
        [ConfigName("PasswordHTTP")]
        public string HttpPassword;
    }
}
