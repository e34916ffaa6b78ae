namespace Ozeki
{
    public class OzGPC_EntityTypeSelector_SMSMessageTypes_SMSWall : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            // Offers OzSMSMessage_TextMessage alongside the types the base registers.
            base.RegisterChildEntityType(typeof(OzSMSMessage_TextMessage));//Register here each OzSMSMessage (each SMS type) based object
            base.RegisterChildTypes();
        }
    }
}
