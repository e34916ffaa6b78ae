/*
 * Type selector over OzC_ChatService types that sets the OzGPC_TypeSelectorDisplay_Solo control as
 * its display in the constructor.
 */
namespace Ozeki {
    [OzA_FormHeader(DescriptionLabel = "A chat service is a program, that can interact with users through the chat network. Select the chat service you wish to install.")]
    public class OzTypeSelector_ChatService : OzTypeSelector_Reg<OzC_ChatService> {
        public OzTypeSelector_ChatService() {
            TypeSelectorGPC = typeof(OzGPC_TypeSelectorDisplay_Solo);
        }
    }
}
