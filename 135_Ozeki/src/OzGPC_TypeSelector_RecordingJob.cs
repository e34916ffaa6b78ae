/*
 * Offers the four concrete recording job types (continuous, event driven, manual, periodic) for
 * selection, registering them before calling the base registration.
 */
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select a type of recording job.")]
    public class OzGPC_TypeSelector_RecordingJob : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzRecordingJob_Continuous));
            RegisterChildEntityType(typeof(OzRecordingJob_EventDriven));
            RegisterChildEntityType(typeof(OzRecordingJob_Manual));
            RegisterChildEntityType(typeof(OzRecordingJob_Periodic));
            base.RegisterChildTypes();
        }
    }
}
