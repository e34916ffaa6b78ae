/*
 * Lists the transfer encodings a MIME body part can declare.
 */
namespace Ozeki.EmailParser
{
	public enum ContentTransferEncoding
	{
		SevenBit,
		EightBit,
		QuotedPrintable,
		Base64,
		Binary
	}
}
