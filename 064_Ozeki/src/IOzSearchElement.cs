/*
 * Search tree node that can reach its parent and tries evaluating against a session, returning
 * matching tasks.
 */
using Ozeki;

namespace Ozeki
{
	internal interface IOzSearchElement
	{
		IOzSearchElement Parent { get; set; }

		bool TryEvaluate(OzP_EmailImapServer session, out OzMessageDeliveryTask[] result);
	}
}
