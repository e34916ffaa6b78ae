/*
 * Manages OzC items, creating OzUser entries and building a user admin grid ordered by name,
 * descending. It is a lazily created singleton whose first creation also creates the default admin
 * and guest users. Once created, later lookups return the same instance without creating those
 * users again.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
	[System.Runtime.Serialization.DataContract]
	public class OzUserManager : OzItemManagerFiltered<OzC>
	{
		public override OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type, Expression<Func<OzC, bool>> filter)
		{
			var entityDescription_User = OzEntityDescription<OzUser>.Get;
			// The admin view is always built for users as a grid with its form, whatever entity description
			// and admin type the caller passes.
			var result = base.Admin(entityDescription_User, OzAdminType.GridWithForm, filter) as OzGPC_GWF<OzC>;
			result.Grid.Filter.Order = new OzItemOrder {Direction = OzOrderDirection.Descending, PropertyName = nameof(OzManagedItemWithName.Name)};
			
			return result;
		}

		#region Basic operations
		/// <summary>
		/// The new user is added to this manager before it is returned.
		/// </summary>
		public OzUser CreateUser(string username)
		{
			OzUser result = new OzUser(username);
			this.Add(result);

			return result;
		}
		#endregion
		#region Singleton stuff
		#region Instance and factory method
		private static readonly object _sync = new object();
		protected static OzUserManager _instance;
		public static OzUserManager Instance
		{
			get
			{
				if (_instance != null) return _instance; 
				return CreateInstance();
			}
		}

		/// <summary>
		/// Public so startup code can force creation. Default users are created inside the lock, so
		/// racing callers cannot both create them.
		/// </summary>
		public static OzUserManager CreateInstance()
		{
			lock (_sync)
			{
				if (_instance != null) return _instance;
				_instance = new OzUserManager();
				_instance.CreateDefaultUser();
			}

			return _instance;
		}
		#region Creating default users

		public void CreateDefaultUser()
		{
			OzUserAdmin.CreateAdminUser();
			OzUserGuest.CreateGuestUser();
		}
		#endregion
		#endregion
		#endregion

		public event EventHandler<OzEventArgs<OzUser>> OnPasswordUpdated;
		public void CallOnPasswordUpdated(OzUser user) => OnPasswordUpdated.Raise(this, new OzEventArgs<OzUser>(user));
		
		protected override void CallOnItemUpdated(OzC item, bool raiseEvent = true)
		{
			base.CallOnItemUpdated(item, raiseEvent);
		}
	}
}
