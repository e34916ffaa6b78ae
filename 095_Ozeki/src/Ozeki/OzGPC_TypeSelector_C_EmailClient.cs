/*
 * Offers the Gmail, SMTP and POP3 client types as child entries before the base selector registers
 * its own.
 */
namespace Ozeki;

public class OzGPC_TypeSelector_C_EmailClient : OzTypeSelectorWithIcon
{
    protected override void RegisterChildTypes()
    {
        RegisterChildEntityType(typeof(OzC_EmailClient_Gmail));
        RegisterChildEntityType(typeof(OzC_EmailClient_SMTP));
        RegisterChildEntityType(typeof(OzC_EmailClient_POP3));
        base.RegisterChildTypes();
    }
}
