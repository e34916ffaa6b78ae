/*
 * Finds, creates and removes conversations held in an item manager keyed by an ID that
 * OzConversation.CreateID derives from the participant list. Lookup by participants and
 * find-or-create both rebuild that ID, so they agree on which stored conversation belongs to a set
 * of friends. Key setup for new conversations is left to subclasses through setupKeys.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzConversationManagerBase : OzItemManager<OzConversation>
    {
        /// <summary>
        /// Scans every stored conversation; the break after the first matching participant adds
        /// each conversation to the result at most once.
        /// </summary>
        public List<OzConversation> FindConversationsOf(OzFriend user)
        {
            List<OzConversation> result = new List<OzConversation>();

            List<OzConversation> list = this.Select().Query();
            foreach (OzConversation conv in list)
            {
                List<OzFriend> convParticipants = conv.Participants.ToList();

                foreach (OzFriend participant in convParticipants)
                {
                    if (participant.Matches(user))
                    {
                        result.Add(conv);
                        break;
                    }
                }
            }

            return result;
        }

        public OzConversation FindConversation(string conversationId)
        {
            // Checking the key first makes an unknown ID return null instead of going through the
            // indexer.
            if (!this.ContainsKey(conversationId))
                return null;

            return this[conversationId];
        }

        /// <summary>
        /// Turns the message's recipient and sender fields into two friends and resolves the
        /// conversation through the local singleton manager, not through this instance.
        /// </summary>
        public OzConversation FindOrCreateConversation(OzMessage message)
        {
            OzFriend toFriend = new OzFriend(message.ToConnection, message.ToAddress, message.ToStation);
            OzFriend fromFriend = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);

            return OzConversationManagerLocal.Instance.FindOrCreateConversation(toFriend, fromFriend);
        }

        public OzConversation FindOrCreateConversation(params OzFriend[] participants)
        {
            // The array form always asks for key setup when a conversation is created.
            return FindOrCreateConversation(participants.ToList(), true);
        }

        /// <summary>
        /// The ID is derived from the participants, so asking again with the same participants
        /// returns the stored conversation instead of a duplicate. setupRSAKey controls whether keys are set up for a new conversation.
        /// </summary>
        public OzConversation FindOrCreateConversation(List<OzFriend> participants, bool setupRSAKey = true)
        {
            string convId = OzConversation.CreateID(participants);

            if (this.ContainsKey(convId))
                return this[convId];

            OzConversation conv = new OzConversation(participants);
            // Keys are set up before Add, so the conversation is complete when it is stored.
            if (setupRSAKey)
                setupKeys(conv);
            this.Add(conv);
            return conv;
        }

        public OzConversation FindConversation(params OzFriend[] participants)
        {
            return FindConversation(participants.ToList());
        }

        public OzConversation FindConversation(List<OzFriend> participants)
        {
            string convId = OzConversation.CreateID(participants);

            if (!this.ContainsKey(convId))
                return null;

            return this[convId];
        }

        protected virtual void setupKeys(OzConversation conv)
        {
        }

        public void RemoveConversation(List<OzFriend> participants)
        {
            string convId = OzConversation.CreateID(participants);
            // Stops quietly if the indexer yields null for the derived ID.
            OzConversation conv = this[convId];
            if (conv == null)
                return;

            this.Remove(conv);
        }

        public void RemoveConversations(OzFriend friend)
        {
            // Every conversation the friend takes part in is collected and removed in one batch.
            List<OzConversation> convs = Select().Where(x => x.ParticipantExists(friend)).Query();
            this.Remove(convs, true);
        }
    }
}
