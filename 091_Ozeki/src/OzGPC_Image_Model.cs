/*
 * Renders a self-closing img tag with id and src, then appends each optional attribute string in a
 * fixed order. Alt, UseMap and Draggable already hold complete attribute text such as alt="logo",
 * or null when unset.
 */
namespace Ozeki;

public class OzGPC_Image_Model : OzGPC_Model
{
	#region Overrides of OzGPC_Model

	public string ImagePath { get; set; }

	public string Alt { get; set; }

	public string UseMap { get; set; }

	public string Draggable { get; set; }
	/// <inheritdoc />
	public override string GetHTML(OzHttpRequestParams req = null)
	{
		var sb = new System.Text.StringBuilder();
		sb.Append("<img id=\"").Append(ID).Append("\" src=\"").Append(ImagePath).Append("\"");
		Append(sb, Alt);
		Append(sb, Class);
		Append(sb, CSS);
		Append(sb, JS);
		Append(sb, Enabled);
		Append(sb, Visibility);
		Append(sb, UseMap);
		Append(sb, CustomData);
		Append(sb, Draggable);
		sb.Append("/>");

		return sb.ToString();
	}

	#endregion
}
