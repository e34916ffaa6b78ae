/*
 * Presents a template-based control as a string-keyed dictionary of child controls. Every write
 * goes to the model's locked map. Every read goes through ItemsCopy, a fresh snapshot from
 * GetItemsCopy, so lookups and enumeration see the map as it was at that moment, and changes made
 * while looping leave the loop unaffected. The model rejects empty keys, null values and duplicate
 * keys, so the void Add methods here drop such entries without any signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	[OzA_Model(typeof(OzGPC_Template_Model),"Template")]
	public class OzGPC_Template : OzGPC, IDictionary<string, OzGPC>
	{
		public string Template
		{
			get => Model.Template;
			set => Model.Template = value;
		}
		/// <summary>
		/// Uses "as", so a model of another type gives null; ItemsCopy then returns null as well.
		/// </summary>
		public new OzGPC_Template_Model Model => base.Model as OzGPC_Template_Model;
		public Dictionary<String, OzGPC> ItemsCopy
		{
			get => Model?.GetItemsCopy();
		}

		public OzGPC_Template()
		{
			
		}

		public OzGPC_Template(string template)
		{
			Model.Template = template;
		}

		public void Clear(bool isDispose)
		{
			Model.Clear(isDispose);
		}

		#region Dictionary

		public OzGPC this[string key]
		{
			get => ItemsCopy[key];
			// Removing before adding lets assignment replace an existing key; with a null value
			// the removal still happens and the add is refused, so the key ends up absent.
			set 
			{
				Model.Remove(key);
				Model.Add(key, value);
			}
		}

		public ICollection<string> Keys => ItemsCopy.Keys;

		public ICollection<OzGPC> Values => ItemsCopy.Values;

		public int Count => ItemsCopy.Count;

		public bool IsReadOnly => false;

		public void Add(string key, OzGPC value)
		{
			Model.Add(key, value);
		}

		public void Add(KeyValuePair<string, OzGPC> item)
		{
			Model.Add(item.Key, item.Value);
		}

		public void Clear()
		{
			Clear(false);
		}

		public bool Contains(KeyValuePair<string, OzGPC> item)
		{
			return ItemsCopy.Contains(item);
		}

		public bool ContainsKey(string key)
		{
			return ItemsCopy.ContainsKey(key);
		}

		/// <summary>
		/// Writes snapshot entries from arrayIndex upward; an array that is too short throws
		/// IndexOutOfRangeException partway through.
		/// </summary>
		public void CopyTo(KeyValuePair<string, OzGPC>[] array, int arrayIndex)
		{
			int arrayIterator = arrayIndex;
			foreach(var kvp in this)
			{
				array[arrayIterator++] = kvp;
			}
		}

		public IEnumerator<KeyValuePair<string, OzGPC>> GetEnumerator()
		{
			Dictionary<String,OzGPC> copy = ItemsCopy;
			// ItemsCopy is null when Model is missing, so an empty enumerator is returned instead.
			if(copy == null)
			{
				return new Dictionary<String, OzGPC>().GetEnumerator();
			}
			return copy.GetEnumerator();
		}

		public bool Remove(string key)
		{
			return Model.Remove(key);
		}

		/// <summary>
		/// Matches on the key alone; the pair's value is not compared.
		/// </summary>
		public bool Remove(KeyValuePair<string, OzGPC> item)
		{
			return Model.Remove(item.Key);
		}

		public bool TryGetValue(string key, out OzGPC value)
		{
			return ItemsCopy.TryGetValue(key, out value);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			Dictionary<String, OzGPC> copy = ItemsCopy;
			if(copy == null)
			{
				return new Dictionary<String, OzGPC>().GetEnumerator();

			}
            return copy.GetEnumerator();
		}

		#endregion

	}
}
