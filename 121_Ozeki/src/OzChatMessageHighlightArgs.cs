/*
 * Event arguments that carry a message ID and a highlight type, both set only by the constructor.
 */
using System;

namespace Ozeki
{
    public class OzChatMessageHighlightArgs : EventArgs
    {
        public string MessageID { get; private set; }
        public OzChatMessageHighlightType Type { get; private set; }

        public OzChatMessageHighlightArgs(string msgID, OzChatMessageHighlightType type)
        {
            this.MessageID = msgID;
            this.Type = type;
        }
    }
}
