/*
 * Renders the contact infos whose owner type ID and owner ID both match the given entity, as a
 * vertical list of rows. Each row shows a bold "Name:" label beside its value, and IndexB clears
 * and rebuilds the control on every request.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public class OzGPC_ContactInfoTable : OzGPC_List
	{
		private string _entityTypeID;
		private string _entityID;
		
		public OzGPC_ContactInfoTable(string entityTypeID, string entityID)
		{
			_entityID = entityID;
			_entityTypeID = entityTypeID;
		}
		
		public override void IndexB(OzHttpRequestParams r)
		{
			Clear(false);
			Add(createTable());
		}
		
		private OzGPC createTable()
		{
			List<OzContactInfo> contactInfos = OzContactInfoManager.Instance.Select().Where(x => x.OwnerTypeID == _entityTypeID && x.OwnerID == _entityID).Query();
			// With no matches an OzGPC_Null is returned instead of an empty list.
			if(contactInfos.Count == 0){
				return new OzGPC_Null();
			}
			OzGPC_List mainList = new OzGPC_List();
			mainList.ItemDistance = "3px";
			foreach(OzContactInfo contactInfo in contactInfos){
				OzGPC_Label dataKey = new OzGPC_Label(contactInfo.DataType.Name + ":");
				// Key labels are capped at 80px wide.
				dataKey.CSS.Box.MaxWidth = "80px";
				dataKey.CSS.Text.FontWeight = OzFontWeight.Bold;
				dataKey.CSSUpdate();
				OzGPC_Label dataValue = new OzGPC_Label(contactInfo.DataValue);
				dataValue.CSSUpdate();
				OzGPC_List dataList = new OzGPC_List();
				dataList.Orientation = OzListItemType.Horizontal;
				dataList.ItemDistance = "3px";
				dataList.Add(dataKey);
				dataList.Add(dataValue);
				mainList.Add(dataList);
			}
			return mainList;
		}
	}
}
