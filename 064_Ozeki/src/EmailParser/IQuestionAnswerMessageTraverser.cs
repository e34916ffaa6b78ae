/*
 * Visitor contract where each visit also gets a caller-supplied TQuestion alongside the parsed
 * message or message part.
 */
using Ozeki.EmailParser;

namespace Ozeki.EmailParser
{
	public interface IQuestionAnswerMessageTraverser<TQuestion, TAnswer>
	{
		TAnswer VisitMessage(OzEmailMessageParser message, TQuestion question);

		TAnswer VisitMessagePart(OzEmailMessageParsed_MessagePart messagePart, TQuestion question);
	}
}
