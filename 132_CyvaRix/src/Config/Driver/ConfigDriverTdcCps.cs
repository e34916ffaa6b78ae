/*
 * Carries the TDC CPS connection settings as public fields marked for data contract serialization,
 * each tagged with its ConfigName key.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the TDC CPS connection ("TDC"); the keys are the ones its driver reads.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverTdcCps : ConfigDriver
    {
        [DataMember]
        [ConfigName("Username")]
        public string Username;

        [DataMember]
        [ConfigName("Password")]
        public string Password;

        [DataMember]
        [ConfigName("LocalEndPoint")]
        public string LocalEndPoint;

        [DataMember]
        [ConfigName("ServiceName")]
        public string ServiceName;

        /// <summary>
        /// Key and field both spell Phonenumber as one word.
        /// </summary>
        [DataMember]
        [ConfigName("Phonenumber")]
        public string Phonenumber;

        /// <summary>
        /// An int; unset, it reads as 0.
        /// </summary>
        [DataMember]
        [ConfigName("PollingPeriod")]
        public int PollingPeriod;

        /// <summary>
        /// Three separate user IDs, one per key; the keys end in ID while the fields end in Id.
        /// </summary>
        [DataMember]
        [ConfigName("SmsNotificationUserID")]
        public string SmsNotificationUserId;

        [DataMember]
        [ConfigName("SendSmsUserID")]
        public string SendSmsUserId;

        [DataMember]
        [ConfigName("ReceiveSmsUserID")]
        public string ReceiveSmsUserId;
    }
}
