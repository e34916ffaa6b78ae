/*
 * Condition that ignores the context and holds only while a connection is registered under the
 * chat user ID given at construction and that connection is Connected.
 */
using Ozeki.Core;
using Ozeki.Token;


namespace Ozeki
{
    [OzA_NiceTypeName("Chat user online")]
    
	public class OzBusinessCondition_ChatUserOnline : OzBusinessCondition
    {
        string _chatUserID;
        
    	/// <summary>
    	/// The ID is the only constructor argument, so a trigger that builds this condition through
    	/// Activator must supply that string.
    	/// </summary>
    	public OzBusinessCondition_ChatUserOnline(string chatUserID)
        {
            _chatUserID = chatUserID;
    	}

		public override bool ConditionStands(OzContext context)
		{
			return isChatUserOnLine();
		}

        private bool isChatUserOnLine()
        {
            OzC conn = OzConnectionManager.Instance[_chatUserID];
            if ( conn == null ) {
                 return false;
            }
            
            if ( conn.ConnectionState != OzConnectionState.Connected ) {
                 return false;
            }
            
        return true;
        }
    }
}
