/*
 * Download-and-install delivery method; its attributes give its own display name and form header,
 * and its StartDelivery override accepts the order and performs no work.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Download and Install")]
    [OzA_Icon("addbutton.svg")]
    [OzA_Description("Edit or add delivery methods")]
    [OzA_FormHeader(DescriptionTitle = "Download and install", DescriptionLabel = "This delivery method allows you to download and install the product.")]
    [DataContract(Name = "OzDeliveryMethod_DownloadAndInstall", Namespace = "Ozeki")]
    public class OzDeliveryMethod_DownloadAndInstall : OzDeliveryMethod
    {
        public override void StartDelivery(OzOrder order)
        {

        }
    }
}
