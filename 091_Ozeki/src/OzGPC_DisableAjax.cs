/*
 * A raw HTML control whose script sets the page's ajaxDisabled flag to true.
 */
namespace Ozeki;

public class OzGPC_DisableAjax : OzGPC_HtmlRaw
{
	public OzGPC_DisableAjax()
	{
		Html = "\r\n     <script type=\"text/javascript\">\r\n        ajaxDisabled = true;\r\n    </script>\r\n";
	}
}
