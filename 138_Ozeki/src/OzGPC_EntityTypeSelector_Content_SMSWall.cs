namespace Ozeki
{
    public class OzGPC_EntityTypeSelector_Content_SMSWall : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            // Adds OzSMSMessage to whatever the base registration provides.
            base.RegisterChildEntityType(typeof(OzSMSMessage));//Register here each OzSMSMessage (each SMS content) based object
            base.RegisterChildTypes();
        }
    }
}
