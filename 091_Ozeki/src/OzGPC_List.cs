/*
 * A page component that holds an ordered list of child components and hands storage, counting,
 * replacement and removal to its OzGPC_List_Model. Orientation and item spacing are turned into
 * CSS class names. Most changes go only to the model; AppendItem, PrependItem and Remove(string)
 * also send JavaScript to every browser so the rendered list follows. Enumeration, ToString and
 * the label search walk the list returned by ItemsCopy, which is null when the base model is not a
 * list model. The full-width subclass sets width to 100% after the base constructor has set
 * vertical orientation and the default distance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Ozeki
{
	public class OzGPC_List_FullWidth : OzGPC_List
	{
		public OzGPC_List_FullWidth(string listItemDistance)
				 : base()
		{
			// The base constructor has already set "15px", so any other value here takes the
			// ItemDistance setter's non-default branch and drops the distance classes.
			ItemDistance = listItemDistance;
			initWith();
		}
		public OzGPC_List_FullWidth()
				: base()
		{
			initWith();
		}

		private void initWith()
		{
			CSS.Box.Width = "100%";
			CSSUpdate();
		}
	}

	[OzA_Model(typeof(OzGPC_List_Model), "List")]
	public class OzGPC_List : OzGPC, IEnumerable<OzGPC>
	{
		/// <summary>
		/// CSS class whose presence is read and toggled by IsResponsive.
		/// </summary>
		const string Responsive = "Responsive";
		public OzGPC_Container DialogContainer;
		public string ColumnWidth { get; set; }

		public override string ToString()
		{
			// Items are joined with ", " using their own ToString; with no list model the base
			// text is returned.
			var model = ItemsCopy;
			return model == null ? base.ToString() : string.Join(", ", model);
		}

		public new OzGPC_List_Model Model
		{
			get
			{
				return base.Model as OzGPC_List_Model;
			}
			
		}
		public bool IsResponsive
		{
			get
			{
				return HasClass(Responsive);
			}
			set
			{
				if (value)
				{
					AddClass(Responsive);
				} else
				{
					RemoveClass(Responsive);
				}
			}
		}
		/// <summary>
		/// Depth-first search in item order: a nested list is searched before later siblings, and
		/// null comes back for an empty list or one with no label at any depth.
		/// </summary>
		public OzGPC_Label GetFirstLabelOfList()
		{
			foreach(OzGPC item in this)
			{
				if (item is OzGPC_Label)
				{
					return (OzGPC_Label)item;
				} else if (item is OzGPC_List)
				{
					var result = ((OzGPC_List)item).GetFirstLabelOfList();
					if (result != null)
					{
						return result;
					}
				}
			}

			return null;
		}

		public new OzGPC this[int index]
		{
			get
			{
				
				// An index at or past Count yields null instead of reaching Model.Get; negative
				// indexes are not checked here.
				if (index >= Model.Count)
					return null;
				
				return Model.Get(index);
			}
			set
			{
				Model.Set(index, value);
			}
		}
		public new int Count
		{
			get
			{
				return Model.Count;
			}
		}
		public new string TagName
		{
			get
			{
				return Model.TagName;
			}
			set
			{
				Model.TagName = value;
			}
		}

		public new void Clear(bool isDispose = false)
		{
			Model.Clear(isDispose);
		}
		public new void RemoveAt(int index)
		{
			Model.RemoveAt(index);
		}

		public new void RemoveRange(int index, int count)
		{
			Model.RemoveRange(index, count);
		}
		public void Remove(OzGPC ozgpc, bool isdispose = true)
		{
			if (ozgpc == null)
				return;
			Model.Remove(ozgpc, isdispose);
		}
		public void RemoveById(string id, bool isDispose = true)
		{
			if (string.IsNullOrEmpty(id))
				return;
			Model.RemoveById(id, isDispose);
		}
		public new void Remove(string id)
		{
			// Only the rendered copy is touched: the id is JavaScript-encoded and a RemoveById
			// call is sent to every browser, while the model keeps the item.
			ExecuteInAllBrowsers("RemoveById('" + OzHttpUtility.JavaScriptStringEncode(id) + "');");
		}
		public bool Contains(OzGPC ozgpc)
		{
			return Model.Contains(ozgpc);
		}
		public void Replace(OzGPC oldItem, OzGPC newItem)
		{
			Model.Replace(oldItem, newItem);
		}
		public void Insert(int index, OzGPC pageComponent, string width = "auto", string height = "auto")
		{
			// "auto" means leave the component's own size; any other value sets the box size and
			// pushes it with CSSUpdate before the item joins the model.
			if (width != "auto")
			{
				pageComponent.CSS.Box.Width = width;
				pageComponent.CSSUpdate();
			}
			if (height != "auto")
			{
				pageComponent.CSS.Box.Height = height;
				pageComponent.CSSUpdate();
			}
			Model.Insert(index, pageComponent);
		}
		public List<OzGPC> ItemsCopy
		{
			get
			{
				return Model == null ? null :Model.GetItemsCopy();
			}
		}

		public void AppendItem(OzGPC item)
		{
			// The item is stored first, then its HTML, rendered with a null argument, is encoded
			// and passed with this list's ID to AppendToList in each browser.
			this.Add(item);
			var content = item.GetHTML(null);
			ExecuteInAllBrowsers("AppendToList('" + ID + "', '" + OzHttpUtility.JavaScriptStringEncode(content) + "');");
		}

		public void PrependItem(OzGPC item)
		{
			this.Insert(0, item);
			var content = item.GetHTML(null);
			ExecuteInAllBrowsers("PrependToList('" + ID + "', '" + OzHttpUtility.JavaScriptStringEncode(content) + "');");
		}

		public void AddItems(params OzGPC[] pageComponents)
		{
			if (pageComponents == null)
				return;
			foreach (OzGPC item in pageComponents)
			{
				if (item != null)
				{
					Add(item);
				}
			}
		}

		public OzGPC Add(OzGPC item)
		{
			// A null item is ignored and null is returned, so callers can chain without a check.
			if (item == null)
				return null;
			return Add(item, "auto", "auto");
		}

		public new T Add<T>(T item) where T : OzGPC
		{
			return (T)Add(item, "auto", "auto");
		}

		public OzGPC Add(OzGPC pageComponent, string width = "auto", string height = "auto")
		{
			if (pageComponent == null)
				return null;
			if (width != "auto")
			{
				pageComponent.CSS.Box.Width = width;
				pageComponent.CSSUpdate();
			}
			if (height != "auto")
			{
				pageComponent.CSS.Box.Height = height;
				pageComponent.CSSUpdate();
			}
			Model.Add(pageComponent);
			return pageComponent;
		}
		public void AddRange(IEnumerable<OzGPC> collection)
		{
			Model.AddRange(collection);
		}
		public IEnumerator<OzGPC> GetEnumerator()
		{
			var copy = ItemsCopy;
			if (copy == null)
			{
				// Without a list model an empty enumerator is returned, so foreach over the list
				// simply does nothing.
				return new List<OzGPC>().GetEnumerator();
			}

			return copy.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			var copy = ItemsCopy;
			if (copy == null)
			{
				return new List<OzGPC>().GetEnumerator();
			}
			return ((IEnumerable)copy).GetEnumerator();
		}

		/// <summary>
		/// The list takes all the room of its container: full width and height, growing in a
		/// flex parent.
		/// </summary>
		public void FillArea()
		{
			CSS.Box.Width = "100%";
			CSS.Box.Height = "100%";
			CSS.Box.Flex = "1";
			CSSUpdate();
		}

		/// <summary>
		/// Space between the border of the list and its items, e.g. "10px".
		/// </summary>
		public void AddPadding(string padding)
		{
			CSS.Box.Padding = padding;
			CSSUpdate();
		}

		public string ItemDistance
		{
			get
			{
				return Model.ItemDistance;
			}
			set
			{
				// Setting the current value does nothing. "15px" keeps spacing in a CSS class: on
				// a vertical list HDistance is added and VDistance removed, and null is stored.
				// "0", "0px" and "auto" remove both classes and store null; any other value, e.g.
				// "8px", removes both classes and is stored as given.
				if (value == Model.ItemDistance)
					return;
				if (value != "15px")
				{
					RemoveClass("VDistance");
					RemoveClass("HDistance");
					if (value == "0" || value == "0px" || value ==  "auto")
					{
						Model.ItemDistance = null;
					} else
						Model.ItemDistance = value;
				} else
				{
					// Undefined matches no case, so with "15px" it gets neither distance class.
					switch (Orientation)
					{
						case OzListItemType.Vertical:
						case OzListItemType.Vertical_Stretched:
						case OzListItemType.Vertical_Flex:
							RemoveClass("VDistance");
							AddClass("HDistance");
							break;
						case OzListItemType.Horizontal:
						case OzListItemType.Horizontal_Stretched:
						case OzListItemType.Horizontal_Flex:
							RemoveClass("HDistance");
							AddClass("VDistance");
							break;
					}
					Model.ItemDistance = null;
				}
			}
		}
		public OzListItemType Orientation
		{
			get
			{
				return Model.Orientation;
			}
			set
			{
				Model.Orientation = value;
				// The model is updated first, then each orientation maps to one default class
				// name; Undefined sets an empty class.
				switch (value)
				{
					case OzListItemType.Undefined:
						Class = "";
						break;
					case OzListItemType.Vertical:
						Class = "OzDefaultVerticalList";
						break;
					case OzListItemType.Vertical_Stretched:
						Class = "OzDefaultVerticalListMax";
						break;
					case OzListItemType.Vertical_Flex:
						Class = "OzDefaultVerticalListFlex";
						break;
					case OzListItemType.Horizontal:
						Class = "OzDefaultHorizontalList";
						break;
					case OzListItemType.Horizontal_Stretched:
						Class = "OzDefaultHorizontalListMax";
						break;
					case OzListItemType.Horizontal_Flex:
						Class = "OzDefaultHorizontalListFlex";
						break;
				}
			}
		}

		public OzGPC_List() : base()
		{
			// Orientation must be set before ItemDistance, because the "15px" branch chooses its
			// class from the orientation.
			Orientation = OzListItemType.Vertical;
			ItemDistance = "15px";
		}

		public override void Dispose()
		{
			if (IsDisposed)
				return;
			// IsDisposed is checked again under SYNC so that two threads racing past the first
			// check still dispose the dialog container only once, before the base cleanup.
			lock (SYNC)
			{
				if (IsDisposed)
					return;
				if (DialogContainer != null)
				{
					DialogContainer.Dispose();
					DialogContainer = null;
				}
				base.Dispose();
			}
		}
	}
}
