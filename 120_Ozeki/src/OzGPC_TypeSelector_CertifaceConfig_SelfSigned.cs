/*
 * Type selector for the self-signed certificate form that registers the CA and signed certificate
 * types as child entity types, ahead of whatever the base selector registers.
 */
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "In this form you may add additional certificates. Please select the type of certification creation.")]
    [OzA_Icon("OzCertificateConfig_SelfSigned_TypeIcon.svg")]
    public class OzGPC_TypeSelector_CertifaceConfig_SelfSigned : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            this.RegisterChildEntityType(typeof(OzCertificateCA));
            this.RegisterChildEntityType(typeof(OzCertificateSigned));
            base.RegisterChildTypes();
        }
    }
}
