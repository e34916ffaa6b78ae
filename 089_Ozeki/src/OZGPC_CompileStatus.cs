/*
 * Holds two labels in an inner list: the left is sized to the full width minus 200px, and the
 * right is right-aligned with 8px padding. LeftText and RightText only set and refresh those
 * labels, casting Left and Right to OzGPC_Label, so assigning another GPC type to either field
 * makes the setters throw.
 */
using System.Collections.Generic;

namespace Ozeki;

public class OzGPC_CompileStatus : OzGPC_List_FullWidth
{
	public OzGPC Left;

	public OzGPC Right;

	protected override List<OzHtmlHead> HeadElements()
	{
		return new List<OzHtmlHead>
		{
			new OzHtmlHead_CSS("CompileStatus.css")
		};
	}

	public OzGPC_CompileStatus()
	{
		OzGPC_List list = new OzGPC_List
		{
			Orientation = OzListItemType.Vertical
		};
		Left = new OzGPC_Label();
		list.Add(Left, "calc(100% - 200px);", "auto");
		Right = new OzGPC_Label();
		Right.CSS.Text.TextAlign = TextAlign.Right;
		Right.CSS.Box.Width = "100%";
		Right.CSS.Box.PaddingRight = "8px";
		list.Add(Right);
		Add(list, "100%", "auto");
	}

	public string LeftText
	{
		set
		{
			((OzGPC_Label)Left).Text = value;
			((OzGPC_Label)Left).Refresh();
		}
	}

	public string RightText
	{
		set
		{
			((OzGPC_Label)Right).Text = value;
			((OzGPC_Label)Right).Refresh();
		}
	}
}
