using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Settings of the system log file, the file every source not excluded from the syslog is
    /// written to (OzSystemLogger.DefaultLogFile).
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("System log")]
    [OzA_FormHeader(DescriptionLabel = "The settings of the system log file.")]
    [DataContract(Name = "OzSysLogConfig", Namespace = "Ozeki")]
    public class OzSysLogConfig : OzLogConsumerFileConfig
    {
        /// <summary>
        /// Whether the execution times of the GUI component evaluations are logged too.
        /// </summary>
        [DataMember]
        public bool IncludeExecTimes { get; set; }

        /// <summary>
        /// Whether the requests served from static content (files, scripts) are logged too.
        /// </summary>
        [DataMember]
        public bool IncludeStaticHttpRequests { get; set; }

        public OzSysLogConfig() : base("System.txt")
        {
            Name = "System log";
        }
    }
}
