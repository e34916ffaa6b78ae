/*
 * A label listing the IDs of a manager's items separated by ", ", so items A, B and C become "A,
 * B, C"; a null manager shows "NULL".
 */
namespace Ozeki
{
	//-------------------------------------------------------------------------
	public class OzGPC_Label_ItemIDList : OzGPC_Label
	{
		public OzGPC_Label_ItemIDList(OzItemManager users)
			: base()
		{
			if (users == null)
			{
				Text = "NULL";
				return;
			}

			var sb = new System.Text.StringBuilder();
			var list = users.GetItems();
			for (int i = 0; i < list.Count; i++)
			{
				sb.Append(list[i].ID);
				if (i < list.Count - 1)
				{
					sb.Append(", ");
				}
			}
			Text = sb.ToString();
		}
	}
}
