/*
 * Leaf of the search tree that applies its single token to every message in the session's mailbox,
 * so its result never depends on siblings; parent nodes combine these sets.
 */
using Ozeki.EmailParser;
using System.Linq;

namespace Ozeki
{
	internal class OzSearchItem : IOzSearchElement
	{
		public IOzSearchElement Parent
		{
			get;
			set;
		}

		private readonly OzSearchToken _token;

		public OzSearchItem(OzSearchToken token)
		{
			_token = token;
		}

		public bool TryEvaluate(OzP_EmailImapServer session, out OzMessageDeliveryTask[] filtered)
		{
			// The full mailbox is fetched on each evaluation, so a tree with k leaves queries it k
			// times.
			var all = session.Mailbox.Select().Query().ToArray();
			var domain = session.ConfigOfEmailImapServer.ImapDomain;
			if (!OzSearchTokenEvaluator.TryEvaluate(all, domain, _token, out filtered))
			{
				return false;
			}
			return true;
		}

		public override string ToString()
		{
			return _token.ToString();
		}
	}
}
