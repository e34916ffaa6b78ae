/*
 * Automatic type selector for business task types, with a prompt in the header.
 */
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select the type of task you wish to create.")]
    public class OzTypeSelectorBusinessTaskType : OzTypeSelector_Auto<OzBusinessTaskType>
    {
    }
}
