/*
 * Type selector over OzChatUserBase types, using the OzGPC_TypeSelectorDisplay_Solo control set in
 * its constructor.
 */
namespace Ozeki {
    [OzA_FormHeader(DescriptionLabel = "Setup a chat user account, or create a chat service by selecting one of the following options.")]
    public class OzTypeSelector_ChatUserBase : OzTypeSelector_Reg<OzChatUserBase> {
        public OzTypeSelector_ChatUserBase() {
            TypeSelectorGPC = typeof(OzGPC_TypeSelectorDisplay_Solo);
        }
    }
}
