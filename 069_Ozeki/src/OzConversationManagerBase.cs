/*
 * Keeps conversations keyed by an ID built from their participant list. Lookups, creation and
 * removal all compute that ID first and test it against the manager. Creation can also call the
 * overridable setupKeys hook on both found and new conversations.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzConversationManagerBase : OzItemManager<OzConversation>
    {
        public OzConversation FindOrCreateConversation(OzMessage message)
        {

            // The recipient is listed first and the sender second, and the lookup goes to the
            // local manager singleton rather than to this instance.
            var fto = new OzFriend(message.ToConnection, message.ToAddress, message.ToStation);
            var src = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);

            return OzConversationManagerLocal.Instance.FindOrCreateConversation(new OzFriend[] { fto, src });
        }

        public OzConversation FindOrCreateConversation(params OzFriend[] participants)
        {
            return FindOrCreateConversation(participants.ToList(), true);
        }

        /// <summary>
        /// With setupRSAKey true, setupKeys runs even on a conversation that already exists, not
        /// only on a new one.
        /// </summary>
        public OzConversation FindOrCreateConversation(List<OzFriend> participants, bool setupRSAKey = true)
        {
            var convId = OzConversation.CreateID(participants);

            if (ContainsKey(convId))
            {
                var conv = this[convId];
                if (setupRSAKey)
                {
                    setupKeys(conv);
                }
                return conv;
            }

            var newConv = new OzConversation(participants);
            if (setupRSAKey)
            {
                setupKeys(newConv);
            }

            // Because an existing ID returns early, each participant set adds at most one
            // conversation.
            base.Add(newConv);

            return newConv;
        }

        public OzConversation FindConversation(params OzFriend[] participants)
        {
            return FindConversation(participants.ToList());
        }

        public OzConversation FindConversation(List<OzFriend> participants)
        {
            var convId = OzConversation.CreateID(participants);

            if (!ContainsKey(convId))
            {
                // A missing conversation yields null here instead of a new one.
                return null;
            }

            return this[convId];
        }

        /// <summary>
        /// Empty in this class; subclasses supply the key setup.
        /// </summary>
        protected virtual void setupKeys(OzConversation conv)
        {
        }

        public void RemoveConversation(List<OzFriend> participants)
        {
            var convId = OzConversation.CreateID(participants);
            var conv = this[convId];

            if (conv == null)
            {
                return;
            }

            base.Remove(conv);
        }

        public void RemoveConversations(OzFriend friend)
        {
            // Every conversation that includes the friend is removed, whoever the other
            // participants are.
            var convs = Select().Where(x => x.ParticipantExists(friend)).Query();

            base.Remove(convs, true);
        }
    }
}
