using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	/// <summary>This class collects the member methods of an OzManagedItem</summary>
	[Serializable]
	public sealed class CydaLio
	{

		#region Constructors, privates

		public CydaLio(OzManagedItem owner)
		{
			Owner = owner;
			// The entity description is taken from the owner's runtime type when M is created.
			EntityDescription = OzEntityDescription.Create(Owner);
		}

		/// <summary>
		/// Occurs when RefreshGuiUpdate e.g. printing or caching problem etc.
		/// </summary>
		public event EventHandler OnGuiUpdateRequested;

		public void CallOnGuiUpdateRequested()
		{
			OnGuiUpdateRequested.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// Dispose the method, but this method 
		/// does not dispose the Owner, please don't use this
		/// method directly, because it is called from the destructor of OzManagedItem
		/// </summary>
		public void Dispose()
		{
			// Only clears the custom log source; LogSource then falls back to the shared default.
			LogSource = null;
		}
		#endregion
		#region Copy, fork


		/// <summary>
		/// Copies the content of this item into the specified item. The properties and the fields
		/// will be copied shallow copy to not to create missunderstandings. If you want to deep
		/// copy the properties, either create a fork method, or create a property, which
		/// clones the content.
		/// </summary>
		public void CopyTo(object to)
		{ 
			// Properties are copied first and fields after, so a field that backs a property ends
			// with the field's value.
			copyProperties(to);
			copyFields(to);
		}

		/// <summary>
		/// <b> Untested method</b> <br />
		/// Performs CopyTo method, but with custom Entity Description.
		/// </summary>
		public void CopyTo(object to, OzEntityDescription ed)
		{ 
			copyPropertyList(to,ed);
			copyFieldList(to,ed);
		}

		private void copyProperties(object to)
		{
			copyPropertyList(to,EntityDescription);
		}

		private void copyPropertyList(object to, OzEntityDescription ed)
		{
			var props=ed.Properties.ToArray();
			foreach (var prop in props)
			{
				if (prop == null)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "Property is null.");
					continue;
				}
				
				try
				{
					copyProp(to, prop);
				}
				catch (Exception ex)
				{
					OzLogger.Log(
						LogSource,
						LogLevel.Warning,
						"Could not copy property '" + prop.ToString() +
						"' of object '" + Owner.GetType()?.ToString() +
						"/" + Owner.ToString() +
						"'. " + ex.Message);
					
				}
			}
		}

		private void copyFields(object to)
		{
			copyFieldList(to,EntityDescription);
		}

		private void copyFieldList(object to, OzEntityDescription ed)
		{
			var fields=ed.Fields.ToArray();
			foreach (var f in fields)
			{
				try
				{
					copyField(to, f);
				}
				catch(Exception ex)
				{
					OzLogger.Log(
						LogSource,
						LogLevel.Warning,
						"Could not copy field '" + f.ToString() +
						"' of object '" + Owner.GetType()?.ToString() +
						"/" + Owner.ToString() +
						"'. " + ex.Message);
					
				}
			}
		}
    
    /// <summary>
    /// Universal fork, but only for dictionaries. Dictionary forked with built-in protoclone function did not work, so this is an alternative implementation.
    /// </summary>
    /// <param name="val">value of a dictionary</param>
		private object ForkValue(object val)
		{ 
      // ForkValue deep-copies a value: managed items are forked, Dictionary<,> values go through
      // ForkGenericDictionary, and anything else is deep-cloned.
      if (val == null)
        return null;
      if (val is OzManagedItem)
        return (val as OzManagedItem).M.Fork();
      
      if (val.GetType().IsGenericType && val.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>))
      {
        return OzFork.ForkGenericDictionary(val);
      } 
      
      return OzFork.DeepClone(val);
		} 

		public void CopyFrom(object from)
		{
			((OzManagedItem)from).M.CopyTo(Owner);
		}
    
    public T Fork<T>()
    {
      return (T)Fork();
    }
    
    public T ForkToInherited<T>()
    {
      // T needs a public parameterless constructor; the copy goes by the owner's description, so
      // members the owner lacks stay at their defaults.
      var result = Activator.CreateInstance<T>();
      CopyTo(result);
      return result;
    }

		/// <summary>
		/// Creates a new instance of the owner's type and copies the content of this item into it.
		/// Returns null if the copy could not be created.
		/// </summary>
		public object Fork()
		{
			var type = Owner.GetType();
			try
			{
				// Any failure, including a type without a parameterless constructor, returns null
				// instead of throwing.
				var res = Activator.CreateInstance(type);
				CopyTo(res);
				return res;
			}
			catch(Exception)
			{
			}
			return null;
		}
		#endregion
		#region Copy internals

		private void copyField(object to, OzFieldDescription field)
		{
			if (field.Info.IsStatic)
			{
				return;
			}
			
			// Without an OzA_Fork attribute the field is copied by reference.
			bool hasAttribute = field.HasAttribute<OzA_Fork>();
			OzA_Fork fork = null;
			if (hasAttribute)
			{
				fork = field.GetAttribute<OzA_Fork>();
			}

			if (hasAttribute)
			{
				if (fork.Mode == OzA_Fork.ForkMode.Ignore)
				{
					return;
				}
				if (fork.Mode == OzA_Fork.ForkMode.SetNull)
				{
					try
					{
						field.SetValue(to, null);
					}
					catch (Exception ex)
					{
						OzLogger.Log(
							LogSource,
							LogLevel.Warning,
							"Could not set field '" + field.ToString() +
							"' of object to null '" + Owner.GetType()?.ToString() +
							"/" + Owner.ToString() +
							"'. " + ex.Message);
					}
					return;
				}
			}
 
			try
			{
				object  val = field.GetValue(Owner);
				// Any fork mode other than Ignore, SetNull and CopyReference deep-copies the
				// value.
				if (hasAttribute && fork.Mode != OzA_Fork.ForkMode.CopyReference)
				{
					val = ForkValue(val);
				}
				field.SetValue(to, val);
			}
			catch (Exception ex)
			{
				OzLogger.Log(
					LogSource,
					LogLevel.Warning,
					"Could not copy field '" + field.ToString() +
					"' of object '" + Owner.GetType()?.ToString() +
					"/" + Owner.ToString() +
					"'. " + ex.Message);
			}
			
		}

		private void copyProp(object to, OzPropertyDesc prop)
		{
				if (!prop.Info.CanWrite)
				{
					return;
				}
				if (!prop.Info.CanRead)
				{
					return;
				}
				// Static and indexed properties are skipped because they cannot be copied per
				// instance.
				if (prop.Info.GetGetMethod().IsStatic || prop.Info.GetIndexParameters().Length > 0)
			{
				return;
			}
			
			bool hasAttribute = prop.HasAttribute<OzA_Fork>();
			OzA_Fork fork = null;
			if (hasAttribute)
			{
				fork = prop.GetAttribute<OzA_Fork>();
			}

			if (hasAttribute)
			{
				if (fork.Mode == OzA_Fork.ForkMode.Ignore)
				{
					return;
				}
 			 	// If setting null fails, the code falls through and copies the value as usual.
 			 	if (fork.Mode == OzA_Fork.ForkMode.SetNull)
			 	{
					try
					{
						prop.SetValue(to, null);
						return;
					}
					catch (Exception ex)
					{
						OzLogger.Log(
							LogSource,
							LogLevel.Warning,
							"Could not set value to null '" + prop.ToString() +
							"' of object '" + Owner.GetType()?.ToString() +
							"/" + Owner.ToString() +
							"'. " + ex.Message);
					}
				}
			}
			try
			{
				var o = prop.GetValue(Owner);
				// The deep copy runs only for non-null values under a fork attribute that is not
				// CopyReference.
				if (o != null && hasAttribute && fork.Mode != OzA_Fork.ForkMode.CopyReference)
				{
					o = ForkValue(o);
				}
				prop.SetValue(to, o);
			}
			catch (Exception ex)
			{
				OzLogger.Log(
					LogSource, 
					LogLevel.Warning,
					"Could not copy property '" + prop.ToString() + 
					"' of object '" + Owner.GetType()?.ToString() +
					"/" + Owner.ToString() + 
					"'. " + ex.Message);
			}
		}
		#endregion
		#region Log source

		[XmlIgnore]
		public OzLogSource LogSource
		{
			get { return _logSource == null ? LogSourceManagedItem : _logSource; }
			set { _logSource = value; }
		}

		public bool IsDefaultLogsource
		{
			get { return _logSource == null || _logSource==LogSourceManagedItem; }
		}
		#endregion
		#region Managers

		/// <summary>
		/// Set a special manager class. In some cases it is useful to
		/// know in a urls the class which should be called (urls only
		/// know about ids). In this case the GetManager method can be used
		/// to enumerate the objects urls.
		/// </summary>
		public void SetItemManager(OzManagedItem manager)
		{
			if (manager == null)
				return;

			_manager = manager;
		}

		/// <summary>
		/// Return the item manager object. If there is no manager, returns null.
		/// See also the SetIndexManager method.
		/// </summary>
		public OzManagedItem GetItemManager()
		{
			return _manager;
		}
		#endregion
		
		//Reference to the original managed item (in case of inherited objects)
		public OzManagedItem Owner;
		
		private OzLogSource _logSource;
		[XmlIgnore]
		private static OzLogSource LogSourceManagedItem = OzLogSource.Create("Managed item");
		private OzManagedItem _manager;


		[OzA_Fork(OzA_Fork.ForkMode.CopySerialized,
			Mode = OzA_Fork.ForkMode.Ignore)]
		public OzEntityDescription EntityDescription;
	}
}
