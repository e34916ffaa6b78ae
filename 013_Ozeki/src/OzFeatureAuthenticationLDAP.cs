/*
 * Provides the LDAP authentication feature as a lazily created singleton. Its start, stop and
 * initialize steps do nothing. During type registration it adds OzAuthenticationProviderLDAP to
 * the authentication feature's provider types and to the provider type selector. It declares a
 * dependency on OzFeatureAuthentication.
 */
namespace Ozeki
{
	/// <summary>
	/// This feature allows all core services work with AD authentication providers.
	/// </summary>
	[OzA_NiceTypeName("Authentication LDAP")]
	public class OzFeatureAuthenticationLDAP : OzFeature
	{
		#region Singleton stuff

		private static readonly object _sync = new object();
		private static OzFeatureAuthenticationLDAP _instance;

		/// <summary>
		/// The constructor is protected, so outside code gets the object only through Instance.
		/// </summary>
		protected OzFeatureAuthenticationLDAP()
		{
		}

		#endregion Singleton stuff

		#region OzFeature

		protected override void DoInitialize()
		{
			// Do nothing here.
		}

		protected override void DoStart()
		{
			// Do nothing here.
		}

		protected override void DoStop()
		{
			// Do nothing here.
		}

		/// <summary>
		/// SetupRedirections has an empty body, so adding sitemap nodes has no effect.
		/// </summary>
		protected override void DoAddSitemapNodes()
		{
			SetupRedirections();
		}

		private void SetupRedirections()
		{
		}

		protected override void DoRegisterTypes()
		{
			OzFeatureAuthentication.AddAuthenticationProviderType(typeof(OzAuthenticationProviderLDAP));
			OzTypeSelector_Reg<OzAuthenticationProvider>.RegisterType(typeof(OzAuthenticationProviderLDAP));
		}

		protected override OzFeature[] DoGetDependencies()
		{
			return new OzFeature[] { OzFeatureAuthentication.Instance };
		}

		#endregion OzFeature

		/// <summary>
		/// Double-checked locking: the first check avoids taking the lock once the instance exists,
		/// and the second check inside the lock stops two threads from each creating one.
		/// </summary>
		public static OzFeatureAuthenticationLDAP Instance
		{
			get
			{
				if (_instance != null)
				{
					return _instance;
				}

				lock (_sync)
				{
					if (_instance != null)
					{
						return _instance;
					}

					_instance = new OzFeatureAuthenticationLDAP();
					return _instance;
				}
			}
		}
	}
}
