namespace Ozeki
{
    /// <summary>
    /// Connection types offered when creating a connection that can send messages to people.
    /// Outside lines get their own sub-selector.
    /// </summary>
    public class OzGPC_HumanConnectionsTypeSelector : OzTypeSelector_Reg<IOzHumanMessaging_Send>
    {

        protected override void RegisterChildTypes()
        {
#if VOIP_PHONE
            OzEntityDescription.Create(typeof(OzC_OutsideLine)).TypeSelector = typeof(OzGPC_EntityTypeSelector_OutsideLines);
            RegisterType(typeof(OzC_OutsideLine));
#endif

            RegisterType(typeof(OzC_SMSClient));

            RegisterType(typeof(OzC_EmailClient));

            RegisterType(typeof(OzC_HTTPServer));

            base.RegisterChildTypes();
        }
    }
}
