/*
 * Keeps a template string and a map from placeholder keys to child controls, guarded by _sync.
 * GetHTML fills the template by replacing each key with its child's rendered HTML. A null map
 * marks the model as disposed, and each method checks for it both before and inside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
	public class OzGPC_Template_Model : OzGPC_Model
	{
		public String Template;

		private Dictionary<String,OzGPC> _gpcsByTemplateKey;

		private readonly object _sync = new object();

		public OzGPC_Template_Model()
		{
			_gpcsByTemplateKey = new Dictionary<string, OzGPC>();
		}

		/// <summary>
		/// Returns false for an empty key, a null control, a disposed model or a key already
		/// present, and true only when the entry is inserted.
		/// </summary>
		public bool Add(String templateKey, OzGPC gpc)
		{
			if(String.IsNullOrEmpty(templateKey) || gpc == null)
			{
				return false;
			}
			if(_gpcsByTemplateKey == null)
			{
				return false;
			}
			lock(_sync)
			{
				if (_gpcsByTemplateKey == null)
				{
					return false;
				}
				if (_gpcsByTemplateKey.ContainsKey(templateKey))
				{
					return false;
				}
				_gpcsByTemplateKey.Add(templateKey,gpc);
				return true;
			}
		}

		/// <summary>
		/// Returns true whenever the key is non-empty and the map exists, whether or not the key
		/// was present.
		/// </summary>
		public bool Remove(String templateKey)
		{
			if(String.IsNullOrEmpty(templateKey))
			{
				return false;
			}
			if(_gpcsByTemplateKey == null)
			{
				return false;
			}
			lock(_sync)
			{
				if(_gpcsByTemplateKey == null)
				{
				    return false;
				}
				_gpcsByTemplateKey.Remove(templateKey);
				return true;
			}
		}

		/// <summary>
		/// Works on a snapshot, replacing every occurrence of each key in turn. For example,
		/// template "&lt;p&gt;{a}&lt;/p&gt;" with key "{a}" rendering "&lt;b&gt;x&lt;/b&gt;" gives
		/// "&lt;p&gt;&lt;b&gt;x&lt;/b&gt;&lt;/p&gt;". Because replacement is sequential in
		/// dictionary order, HTML inserted earlier can match a later key. Null or disposed children
		/// leave their key text in place.
		/// </summary>
		public override String GetHTML(OzHttpRequestParams req = null)
		{
		    Dictionary<String, OzGPC> gpcs = GetItemsCopy();

		    String str = Template;
		    StringBuilder builder = new StringBuilder();
		    foreach (var kvp in gpcs)
		    {
		        if (str.Contains(kvp.Key))
		        {
		            OzGPC gpc = kvp.Value;
		            if (gpc != null && !gpc.IsDisposed)
		            {
		                Append(builder, gpc, req);

		                str = str.Replace(kvp.Key, builder.ToString());
		                // Reset so the next child's HTML is not appended onto this one.
		                builder.Clear();
		            }
		        }
		    }

		    return str;
		}

		public override bool IndexChildren(Func<OzGPC, bool> function)
		{
			// Iterates a copy so children can be added or removed during indexing.
			Dictionary<string, OzGPC> itemsCopy = GetItemsCopy();
            return IndexChildren(itemsCopy.Values, function);
		}

		/// <summary>
		/// Shallow copy: the new dictionary holds the same control references. It is empty once
		/// disposed.
		/// </summary>
		public Dictionary<String,OzGPC> GetItemsCopy()
		{
			if(_gpcsByTemplateKey == null)
			{
				return new Dictionary<String,OzGPC>();
			}
			lock(_sync)
			{
				Dictionary<String,OzGPC> itemsCopy = new Dictionary<string, OzGPC>();
				if(_gpcsByTemplateKey == null)
				{
				    return itemsCopy;
				}
				itemsCopy = _gpcsByTemplateKey.ToDictionary(x => x.Key, x => x.Value);
				return itemsCopy;
			}
		}

		public override void Dispose()
		{
			// A second Dispose returns here, so children are disposed only once.
			if(_gpcsByTemplateKey == null)
			{
				return;
			}
			Clear(true);
			_gpcsByTemplateKey = null;
			base.Dispose();
		}

		public void Clear(bool isDispose = false)
		{
			if(_gpcsByTemplateKey == null)
			{
				return;
			}
			lock(_sync)
			{
				if(_gpcsByTemplateKey == null)
				{
				    return;
				}
				if(isDispose)
				{
				    disposeItems();
				}
				_gpcsByTemplateKey.Clear();
			}
		}

		/// <summary>
		/// Expects the caller to hold _sync and to have checked that the map is non-null.
		/// </summary>
		private void disposeItems()
		{
			foreach(OzGPC gpc in _gpcsByTemplateKey.Values)
			{
				if(gpc != null)
				{
				    gpc.Dispose();
				}
			}
		}
	}
}
