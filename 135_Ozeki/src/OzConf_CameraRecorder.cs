/*
 * Defines the camera recorder's settings entry. Its only setting is a cleanup block, which the
 * form attributes place in a "Cleanup" group. OzConf_RecordingCleaning re-declares EnableAutoClean
 * and ValidityTime from OzConf_Cleanup only to attach its own data-contract and form attributes.
 * Every get and set passes straight to the base, so storage and cleanup behaviour stay in
 * OzConf_Cleanup.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// OzConf_CameraRecorder is the implementation to manage settings for Camera Recorder application.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_CameraRecorder", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Cleanup settings")]
    [OzA_Icon("Cleanup_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = @"Configure your Camera Recorder cleanup settings. When cleanup is enabled, 
        recordings older than the specified timespan will be removed.")]
    public class OzConf_CameraRecorder : OzConf
    {
        private const string ConfigurationName = "General settings";

        /// <summary>
        /// Cleaning is created here so a newly constructed entry starts with a cleanup block rather
        /// than null. The base receives the fixed name "General settings".
        /// </summary>
        public OzConf_CameraRecorder() : base(ConfigurationName)
        {
            Cleaning = new OzConf_RecordingCleaning();
        }

        [DataMember]
        [OzA_Form("Cleaning", GroupBox = "Cleanup")]
        public OzConf_RecordingCleaning Cleaning { get; set; }
    }

    [Serializable]
    [DataContract(Name = "OzConf_RecordingCleaning", Namespace = "Ozeki")]
    [OzA_Form("OzRecordingCleaning_Config")]
    public class OzConf_RecordingCleaning : OzConf_Cleanup
    {
        [DataMember]
        [OzA_Form("EnableAutoClean", After = "Enable Cleanup", Label = "", 
            LabelPosition = OzA.LabelPosition.After, GroupBox = "Cleanup", Description = "Enables automatic cleanup of video recordings and camera snapshots.")]
        public override bool EnableAutoClean
        {
            get
            {
                return base.EnableAutoClean;
            }
            set
            {
                base.EnableAutoClean = value;
            }
        }

        /// <summary>
        /// ValidityTime is the age limit shown as "Remove recordings after" and is edited with a
        /// time span picker; only the attributes differ from the base property.
        /// </summary>
        [DataMember]
        [OzA_Form("ValidityTime", Label = "Remove recordings after", GroupBox = "Cleanup", Type = typeof(OzGPC_TimeSpanPicker),
            Order = 1001, CSSLabel= "align-self: center;")]
        public override TimeSpan ValidityTime
        {
            get
            {
                return base.ValidityTime;
            }
            set
            {
                base.ValidityTime = value;
            }
        }
    }
}
