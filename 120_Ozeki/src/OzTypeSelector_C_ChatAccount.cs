/*
 * Declares a type selector over IOzChatAccount, whose display name and prompt come from its
 * attributes.
 */
using Ozeki.Gui;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat accounts")]
    [OzA_FormHeader(DescriptionLabel = "Please select the chat account you wish to install.")]
    public class OzTypeSelector_C_ChatAccount : OzTypeSelector_Reg<IOzChatAccount>
    {
        /// <summary>
        /// The body is empty, so all construction is left to the generic base class.
        /// </summary>
        public OzTypeSelector_C_ChatAccount()
        {
        }
    }
}
