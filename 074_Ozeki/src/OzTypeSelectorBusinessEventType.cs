/*
 * Automatic type selector for business event types, with a prompt in the header.
 */
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select the type of event you wish to create.")]
    public class OzTypeSelectorBusinessEventType : OzTypeSelector_Auto<OzBusinessEventType>
    {
    }
}
