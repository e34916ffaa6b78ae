namespace Ozeki
{

	/// <summary>
	/// GamepadExtension
	/// </summary>
	[OzA_NiceTypeName("Gamepad Snap extension")]
	public class OzFeature_SnapExtension_Gamepad : OzFeature
	{
        #region Public constants

        public const string GamepadJS = "snap_Gamepad.js";

		#endregion Public constants

		#region Private Members

		private static OzFeature_SnapExtension_Gamepad _instance = null;

		#endregion Private Members

		#region Init

		protected override void DoInitialize()
		{
			OzFeature_All_SnapExtensions.Instance.RegisterJS(GamepadJS);
		}

    protected override OzFeature[] DoGetDependencies()
    {
#if BROWSER_SENSORS
      return new OzFeature[] { OzFeatureBrowserGamepad.Instance };
#else
      return new OzFeature[0];
#endif
    }

    #endregion Init

    #region Singleton
    private static readonly object _sync = new object();

		public static OzFeature_SnapExtension_Gamepad Instance
		{
			get
			{
				if (_instance != null)
					return _instance;

				lock (_sync)
				{
					if (_instance != null)
						return _instance;

					_instance = new OzFeature_SnapExtension_Gamepad();

					return _instance;
				}
			}
        }

        protected OzFeature_SnapExtension_Gamepad()
        {
        }
        #endregion Singleton
    }
}
