/*
 * Lists the connection types registered under OzC_Messaging_Email, with a caption and a prompt.
 */
namespace Ozeki;

[OzA_NiceTypeName("E-mail connection")]
[OzA_FormHeader(DescriptionLabel = "Please select the e-mail connection you wish to install.")]
public class OzGPC_TypeSelector_C_Messaging_Email : OzTypeSelector_Reg<OzC_Messaging_Email>;
