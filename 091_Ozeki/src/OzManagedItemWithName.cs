using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Ozeki
{

	/// <summary>
	/// Managed item with getter and setter properties for name attribute.
	/// </summary>
	[Serializable]
	[DataContract(Name = "OzManagedItemWithName", Namespace = "Ozeki")]
	public class OzManagedItemWithName : OzManagedItem, IOzName, IComparable
	{
		private string _name;

		#region Public delegates
		public delegate string CreateNameType(Type T, object item);

		/// <summary>
		///   Override this in your client project<br />
		///   In a local project implement this method as:<br />
		///   OzManagedItemWithName.CreateNameDelegate = CreateName;<br />
		///   CreateName = T => "";
		/// </summary>
		public static CreateNameType CreateNameDelegate;
		#endregion

		#region Constructor
		public OzManagedItemWithName()
		{
		}

		/// <summary>
		/// Name property, will show up in forms and other visible content.
		/// </summary>
		[DataMember]
		[OzA_SQLColumn("name")]
		[OzA_NiceTypeName("Name")]
		[OzA_Fork(OzA_Fork.ForkMode.Ignore)]
		public virtual string Name
		{
			// A missing name is generated on first read and kept, so it stays the same across
			// later reads.
			get { return _name ?? (_name = CreateName(GetType())); }
			set
			{
				_name = value;
				// Setting the name raises a change event even when the value is unchanged.
				CallOnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Is the name null or is the item serializable.
		/// </summary>
		/// <returns><c>true</c>, if name is null, <c>false</c> otherwise.</returns>
		public bool IsNameNullOrEmpty()
		{
			// This reads the field directly, so it never triggers generation of a name.
			return string.IsNullOrEmpty(_name);
		}

		/// <summary>
		/// Calls the CreateNameDelegate property <see cref="OzManagedItemWithName.CreateNameDelegate"/>.
		/// If CreateNameDelegate is null, it returns a random string with length of 12.
		/// </summary>
		[OzA_DoNotObfuscate]
		public virtual string CreateName(Type t)
		{
			if (CreateNameDelegate != null)
			{
				return CreateNameDelegate(t, this);
			}
			// Without a delegate installed, each unnamed item gets a random 12-character name.
			return CyneTraStrings.RandomString(12);
		}
		#endregion
  	#region Overridden methods

		/// <summary>
		/// Created custom to string method.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString()
		{
            // Reads Name, so ToString can cause a name to be generated.
            return GetType().Name + "(" + EntityDescription.NiceTypeName + "): " + Name;
		}

		/// <summary>
		/// Compares the names of the items.
		/// </summary>
		public override int CompareTo(object obj)
		{
			var other = obj as OzManagedItemWithName;
			if (other != null)
			{
				// Ordering is by name only; a non-matching type compares as equal, and this
				// ignores the ID-based ordering of the base class.
				return Name.CompareTo(other.Name);
			}
			return 0;
		}
		#endregion
  	#region JS methods under construction
		/// <summary>
		/// Project specific javascript method.
		/// </summary>
		public virtual OzGPC GPC_Details_TypeIcon()
		{
			return null;
		}
  	
		/// <summary>
		/// Project specific javascript method.
		/// </summary>
		public virtual OzGPC GPC_Details_HomeOnRight()
		{
			return null;
		}
  	
		/// <summary>
		/// Project specific javascript method.
		/// </summary>
		public virtual OzGPC GPC_Details_Main(OzHttpRequestParams r)
		{
			return null;
		}
  	
  		/// <summary>
		/// Project specific.
		/// </summary>
  		public virtual List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
  		{
  			return new List<OzProvidedTabPage>();
  		}
		#endregion
  	
	#region Locking
		/// <summary>
		/// Locks are neither serialized nor copied when forking, so every copy starts unlocked.
		/// </summary>
		[NonSerialized]
		[OzA_Fork(OzA_Fork.ForkMode.CopySerialized, Mode = OzA_Fork.ForkMode.Ignore)]
		private ConcurrentDictionary<object, string> _locks;

		[OzA_Fork(OzA_Fork.ForkMode.CopySerialized, Mode = OzA_Fork.ForkMode.Ignore)]
		private ConcurrentDictionary<object, string> Locks {
			get
			{
				// Created on first use, because deserialization skips the constructor and leaves
				// the field null.
				if (_locks == null)
				{
					_locks = new ConcurrentDictionary<object, string>();
				}
				return _locks;
			}
		}

		/// <summary>
		/// Lock the item for the custom sender. This way you can
		/// create locks which cheks if the given instance has placed the lock. If
		/// so another lock will not be added. If the instance has no lock, it will
		/// be placed, so only the original lock can remove it.
		/// </summary>
		/// <param name="sender">Lock instance.</param>
		/// <param name="message">Message to show, presenting the reason of the lock.</param>
		public void Lock(object sender, string message)
		{
			// Each sender holds at most one lock; a second call is logged and its message dropped.
			if (Locks.ContainsKey(sender))
			{
				OzLogger.Log(
					M.LogSource,
					LogLevel.Warning,
					"This item '" + ToString() + "' is already locked by '" +
					sender.ToString() + "'. No additional lock is placed.");
				return;
			}
			// ContainsKey followed by TryAdd is not atomic; if two calls race, TryAdd keeps the
			// first message.
			Locks.TryAdd(sender, message);
		}

		/// <summary>
		/// Removes the lock placed before by the <see cref="Lock"/> method.
		/// </summary>
		/// <param name="sender">Lock instance, which was used to set the log.</param>
		public void UnLock(object sender)
		{
			if (!Locks.ContainsKey(sender))
			{
				OzLogger.Log(
					M.LogSource,
					LogLevel.Warning,
					"This item '" + ToString() + "' is not locked by '" +
					sender.ToString() + "'. Cannot remove lock.");
				return;
			}
			string val;
			// Removal is keyed by sender, so only the object that placed a lock can release it.
			Locks.TryRemove(sender, out val);
		}

		/// <summary>
		/// Indicates when the item is locked and provides the message (of the lock) which can be a log or a reason
		/// of the lock.
		/// </summary>
		/// <returns><c>true</c>, if the item is locked., <c>false</c> otherwise.</returns>
		/// <param name="message">Messages joined with ', ' if there are multiple locks.</param>
		public bool IsLocked(out string message)
		{
			message = "";
			if (Locks.Count == 0)
			{
				return false;
			}
			// With two locks holding "a" and "b" the message is "a, b", in the dictionary's own
			// order.
			message = string.Join(", ", Locks.Values);
			return true;
		}
		/// <summary>
		/// Indicates when the item is locked.
		/// </summary>
		/// <returns><c>true</c>, if the item is locked, <c>false</c> otherwise.</returns>
		public bool IsLocked()
		{
			string temp;
			return IsLocked(out temp);
		}
	#endregion
	}
}
