/*
 * Holds the persisted choice of hardware for AI inference. The DataContract attributes save it,
 * and the form attributes show it as an enum drop-down on the General tab of the settings form.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The hardware the AI models run on.
    /// </summary>
    [OzA_NiceTypeName("AI hardware settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Select the hardware the AI models run on.")]
    [OzA_FormHeader(DescriptionLabel = "Select the hardware the AI models run on.")]
    [DataContract(Name = "OzConf_AIHWSettings", Namespace = "Ozeki")]
    public class OzConf_AIHWSettings : OzConf
    {
        /// <summary>
        /// DataMember makes the data contract serializer save and reload this value, and the form
        /// attribute lists the OzEnum_AICPUType values in a combo box.
        /// </summary>
        [DataMember]
        [OzA_Form("AICPUType", Label = "Inference hardware", TabPage = "General", GroupBox = "Hardware", Order = 10,
            Type = typeof(OzGPC_ComboBox_Enum<OzEnum_AICPUType>),
            Description = "Auto uses an NVidia GPU (CUDA 12) when one is found, otherwise the CPU (AVX2).")]
        public OzEnum_AICPUType AICPUType { get; set; }
    }
}
