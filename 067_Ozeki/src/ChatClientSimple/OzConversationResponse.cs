/*
 * Plain data holder with public fields: a message list, a report list and one DateTime.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.ChatClientSimple
{
    internal class OzConversationResponse
    {
        /// <summary>
        /// No initializers, so both lists stay null until a caller assigns them.
        /// </summary>
        public List<OzMessage> Messages;
        public List<OzChatMessageReport> Reports;
        public DateTime LastMessageEnvelopeCreated;
    }
}
