/*
 * Base for dialogs, shown with an optional owner and optionally from HTTP request parameters.
 */
namespace Ozeki;

public abstract class OzGPC_DialogBase : OzGPC
{
	public abstract void Show( OzGPC owner = null );

	public abstract void Show( OzHttpRequestParams request, OzGPC owner = null );
}
