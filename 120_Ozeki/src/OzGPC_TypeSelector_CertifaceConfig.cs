/*
 * Type selector for certificate forms that registers the uploaded and edited certificate types as
 * child entity types before the base selector registers its own.
 */
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "In this form you may create or uploaded certificates. Please choose an option.")]
    [OzA_Icon("OzCertificateConfig_SelfSigned_TypeIcon.svg")]
    public class OzGPC_TypeSelector_CertifaceConfig : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            this.RegisterChildEntityType(typeof(OzCertificateUploaded));
            this.RegisterChildEntityType(typeof(OzCertificateEdited));
            base.RegisterChildTypes();
        }
    }
}
