/*
 * A power that adds a "Chat" tab to a connection's details page. A user viewing their own page
 * gets the desktop chat view. Anyone else gets a chat held in a session container that is keyed
 * per page. The power declares the conversation host power as a dependency.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat window"), OzA_Icon("user-chat.svg"), OzA_Description("Add a chat window to the details page of a connection. With this chat window, the currently logged on user can chat directly with the connection. This power is useful if you wish to test the messaging capabilities of hardware devices.")]
    [System.Runtime.Serialization.DataContract(Name = "OzPowerChat_Window", Namespace = "Ozeki")]
    public class OzPowerChat_Window : OzPowerOfC
    {
        /// <summary>
        /// Not serialized. It is reassigned each time createTab_Chat runs, so it always refers to
        /// the most recently built tab.
        /// </summary>
        [System.NonSerialized] public OzGPC_SessionContainer<OzGPC_ChatForC> ChatForC;

        public OzPowerChat_Window()
        {
            
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> l = new List<OzProvidedTabPage>();
            // The session user is compared with the owner, so someone viewing their own page does
            // not get a chat with themselves.
            if(r.Session.UserID == Owner.ID){
                l.Add(createTab_ChatHome());
            }else{
                l.Add(createTab_Chat());
            }

            return l;
        }

        protected OzProvidedTabPage createTab_Chat(){
            // The container uses PageParameter sessions and is created with C.
            ChatForC = new OzGPC_SessionContainer<OzGPC_ChatForC>(OzSessionType.PageParameter, C);
            return new OzProvidedTabPage("Chat", ChatForC, "MessageSettings_top_menu.svg", OzVisibility.AdminOnly, "OzGreenControlButton OzControlButton");
        }

        protected OzProvidedTabPage createTab_ChatHome(){
            var chatForC = new OzGPC_ChatForDesktop();
            return new OzProvidedTabPage("Chat", chatForC, "MessageSettings_top_menu.svg", OzVisibility.AdminOnly, "OzGreenControlButton OzControlButton");
        }

        public override Type[] GetDependencies()
        {
            return new Type[]{ typeof(OzPowerChat_ConversationHost)};
        }
    }
}
