/*
 * Adds snap_EV3.js to the shared list of Snap extension scripts when the Lego feature initializes.
 * One instance is created lazily and shared by all callers.
 */
namespace Ozeki
{

	[OzA_NiceTypeName("Lego Snap extension")]
	public class OzFeature_SnapExtension_Lego : OzFeature
	{
        #region Public constants

        public const string LegoJS = "snap_EV3.js";

        #endregion Public constants

        #region Private Members

        private static OzFeature_SnapExtension_Lego _instance = null;

        #endregion Private Members

        #region Init

        protected override void DoInitialize()
        {
            // Only names ending in ".js" are accepted, and a duplicate is skipped, so this adds
            // the script once.
            OzFeature_All_SnapExtensions.Instance.RegisterJS(LegoJS);
        }

        #endregion Init

        #region Singleton
        private static readonly object _sync = new object();

		public static OzFeature_SnapExtension_Lego Instance
		{
			get
			{
				if (_instance != null)
					return _instance;

				// The second check under the lock ensures only one instance is ever assigned.
				lock (_sync)
				{
					if (_instance != null)
						return _instance;

					_instance = new OzFeature_SnapExtension_Lego();

					return _instance;
				}
			}
        }

        protected OzFeature_SnapExtension_Lego()
        {
        }

        #endregion Singleton
    }
}
