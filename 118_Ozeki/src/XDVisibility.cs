/*
 * The three ways an element can be shown: visible, hidden or transparent.
 */
namespace Ozeki
{
	public enum XDVisibility
	{
		Visible,
		Hidden,
		Transparent
	}
}
