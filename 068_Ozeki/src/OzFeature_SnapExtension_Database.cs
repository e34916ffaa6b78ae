/*
 * Adds snap_Database.js to the shared list of Snap extension scripts when this feature
 * initializes, and provides one lazily created instance.
 */
namespace Ozeki

{
	[OzA_NiceTypeName("Database Snap extension")]
	public class OzFeature_SnapExtension_Database : OzFeature
	{
        #region Public constants

        public const string DatabaseJS = "snap_Database.js";

		#endregion Public constants

		#region Private Members

		private static OzFeature_SnapExtension_Database _instance = null;

		#endregion Private Members

		#region Init

		protected override void DoInitialize()
		{
			// RegisterJS ignores names already in the list, so a repeated initialization adds the
			// script only once.
			OzFeature_All_SnapExtensions.Instance.RegisterJS(DatabaseJS);
		}

		#endregion Init

		#region Singleton
		private static readonly object _sync = new object();

		public static OzFeature_SnapExtension_Database Instance
		{
			get
			{
				if (_instance != null)
					return _instance;

				// Checked again under the lock, so threads racing past the first check still share
				// one object.
				lock (_sync)
				{
					if (_instance != null)
						return _instance;

					_instance = new OzFeature_SnapExtension_Database();

					return _instance;
				}
			}
        }

        protected OzFeature_SnapExtension_Database()
        {
        }

        #endregion Singleton
    }
}
