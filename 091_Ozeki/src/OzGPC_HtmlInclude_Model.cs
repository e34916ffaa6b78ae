/*
 * Model for OzGPC_HtmlInclude that renders its Tag string verbatim and hashes by that string.
 */
namespace Ozeki;

public class OzGPC_HtmlInclude_Model : OzGPC_Model
{
	#region Overrides of OzGPC_Model

	/// <inheritdoc />
	public override string GetHTML(OzHttpRequestParams req = null)
	{
		return Tag;
	}

	/// <inheritdoc />
	public override int GetHashCode()
	{
		return Tag.GetHashCode();
	}


	#endregion
}
