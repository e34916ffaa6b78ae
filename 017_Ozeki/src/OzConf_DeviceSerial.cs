namespace Ozeki
{
    using System.Runtime.Serialization;

    /// <summary>Serial device configuration.</summary>
    [OzA_Form("DeviceSerialConfig", TabPage = "General")]
    [DataContract(Name = "OzConf_DeviceSerial", Namespace = "Ozeki")]
    public class OzConf_DeviceSerial : OzConf_C_Chat
    {
        protected const string Title_Hardware_Required = "Hardware required";

        protected const string Title_Libraries = "Necessary libraries";

        /// <summary>Gets or sets a value indicating whether the task connects on startup.</summary>
        /// <value>true if connect on startup, false if not.</value>
        [OzA_NiceTypeName("ConnectOnStartup")]
        public override bool ConnectOnStartup
        {
            get { return false; }
            set { }
        }
    }
}
