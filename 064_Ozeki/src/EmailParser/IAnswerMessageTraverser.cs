/*
 * Visitor contract that yields a TAnswer when visiting a parsed message or one part of it.
 */
using Ozeki.EmailParser;

namespace Ozeki.EmailParser
{
	public interface IAnswerMessageTraverser<TAnswer>
	{
		TAnswer VisitMessage(OzEmailMessageParser message);

		TAnswer VisitMessagePart(OzEmailMessageParsed_MessagePart messagePart);
	}
}
