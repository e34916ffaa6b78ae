/*
 * A form collection of data field inputs labelled "Field". Its parsed value is a Dictionary from
 * each item's key to its value.
 */
namespace Ozeki
{
	using global::System;
	using global::System.Collections.Generic;

	internal class OzGPC_DataFieldCollection : OzGPC_Collection<OzGPC_DataFieldInput>
	{
		public OzGPC_DataFieldCollection()
			: base("Field")
		{
		}

		protected override object ParseCollectionItems(List<object> collectionItems)
		{
			Dictionary<string, string> retList = new Dictionary<string, string>(collectionItems.Count);
			foreach (object item in collectionItems)
			{
				KeyValuePair<string, string> collectionItem;
				if (item is KeyValuePair<string, string>)
				{
					collectionItem = (KeyValuePair<string, string>)item;
				}
				else
				{
					// Any item other than KeyValuePair<string, string> aborts the parse.
					throw new Exception("Collection item is not a type of 'KeyValuePair<string, string>'.");
				}
				// Dictionary.Add throws ArgumentException on a repeated key.
				retList.Add(collectionItem.Key, collectionItem.Value);
			}
			return retList;
		}
	}
}
