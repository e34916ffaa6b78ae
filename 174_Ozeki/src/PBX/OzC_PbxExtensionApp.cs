/*
 * Declares the "Service" connection type, which adds no behaviour to
 * OzC_PbxExtension_ConnectionOriented. Its attributes only supply the name, icon, description and
 * form header for automated services.
 */
using System.Runtime.Serialization;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    [OzA_NiceTypeName("Service")]
    [OzA_Icon("oz-echo-test-extension.svg")]
    [OzA_Description("Automated extensions used to provide phone system services.",
            DescriptionTitle = "PBX Services", Order = 4)]
    [OzA_FormHeader(DescriptionLabel = "Please setup the phone system service.")]
    [DataContract(Name = "OzC_PbxExtensionApp", Namespace = "Ozeki.PBX")]
    public class OzC_PbxExtensionApp : OzC_PbxExtension_ConnectionOriented
    {
        public OzC_PbxExtensionApp()
        {
        }
    }
}
