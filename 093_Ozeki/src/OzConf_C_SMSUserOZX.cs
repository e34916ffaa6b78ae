/*
 * Settings for an OZX network user account: speed limit, outbox size limit and cleanup policy. On
 * load or creation, missing or older values are brought up to date.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_C_SMSUserOZX", Namespace = "Ozeki")]
    public class OzConf_C_SMSUserOZX : OzConf_C_NetworkUser
    {
        public OzConf_C_SMSUserOZX()
        {
            this.Init();
        }

        private void Init()
        {
            // Throttling config built from the values false and 0.
            this.ThrottlingConfig = new OzConf_P_Throttling(false, 0);
            this.OutboxConfig = new OzConf_C_MaxOutboxSize();
        }

        /// <summary>
        /// Sealed, so subclasses cannot skip these adjustments. A missing outbox config is
        /// recreated. A maximum of exactly 10000 is raised to 25000, while any other value is kept.
        /// An Undefined cleanup policy becomes CleanupOnSubmitReport, and any set policy is left
        /// alone.
        /// </summary>
        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (this.OutboxConfig == null)
                this.OutboxConfig = new OzConf_C_MaxOutboxSize();
            if (this.OutboxConfig.MaxSize == 10000)
                this.OutboxConfig.MaxSize = 25000;
            if (this.CleanupPolicy != OzCleanupModeType.Undefined)
                return;
            this.CleanupPolicy = OzCleanupModeType.CleanupOnSubmitReport;
        }

        [DataMember]
        [OzA_Form("ThrottlingConfig", GroupBox = "Speed limit")]
        public OzConf_P_Throttling ThrottlingConfig { get; set; }

        [DataMember]
        [OzA_Form("OutboxSizeConfig", GroupBox = "Outbox limit")]
        public OzConf_C_MaxOutboxSize OutboxConfig { get; set; }

        [DataMember]
        [OzA_Form("CleanupPolicy", GroupBox = "Cleanup", TabPage = "Advanced", Order = 1000, Label = "", LabelPosition = OzA.LabelPosition.Below, Description = "Immediate message removal is required for very high performance systems.", Popup = "For best performance, the 'Cleanup on submit report' is the best choice")]
        public OzCleanupModeType CleanupPolicy { get; set; }
    }
}
