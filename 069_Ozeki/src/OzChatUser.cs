using System.Runtime.Serialization;
using Ozeki.Libs.Rest;

namespace Ozeki
{
    /// <summary>
    /// This class can be used to create chat users
    /// </summary>
    [OzA_NiceTypeName("Chat user")]
    [OzA_Icon("User_TypeIcon.svg")]
    [DataContract(Name = "OzChatUserBase", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "A chat user can participate in conversations and can be a friend of other users.")]
    public class OzChatUser : OzManagedItem
    {
        /// <summary>
        /// Parameterless constructor with no setup of its own; the user's state comes from the
        /// OzManagedItem base.
        /// </summary>
        public OzChatUser()
        {
                
        }
    }

    /// <summary>
    /// This class can be used to select a chat user type
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Setup a chat user account, or create a chat service by selecting one of the following options.")]
    public class OzTypeSelector_ChatUser : OzTypeSelector_Reg<OzChatUser>
    {
        /// <summary>
        /// Class constructor. Sets the user type selector dispay. 
        /// </summary>
        public OzTypeSelector_ChatUser()
        {
            // Picks the single-option layout for this chooser, set in the constructor so it is in
            // place before the selector is shown.
            this.TypeSelectorGPC = typeof(OzGPC_TypeSelectorDisplay_Solo);
        }
    }
    
}
