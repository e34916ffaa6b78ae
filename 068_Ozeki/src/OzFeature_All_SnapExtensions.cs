using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	[OzA_NiceTypeName("Snap extensions")]
	public class OzFeature_All_SnapExtensions : OzFeature
	{
		#region private members

		private readonly List<string> _extensionJSList;

		#endregion private members

		#region Init

		protected override void DoRegisterTypes()
		{
#if BROWSER_SENSORS
			OzFeatureDesktop.Instance.TrayIcons_Add(typeof(OzTrayIcon_Snap));
#endif
		}

		#endregion Init

		#region Singleton

		protected OzFeature_All_SnapExtensions()
		{
			_extensionJSList = new List<string>();
		}

		private static OzFeature_All_SnapExtensions _instance = null;
		private static readonly object _sync = new object();

		public static OzFeature_All_SnapExtensions Instance
		{
			get
			{
				if (_instance != null)
					return _instance;

				lock (_sync)
				{
					if (_instance != null)
						return _instance;

					_instance = new OzFeature_All_SnapExtensions();

					return _instance;
				}
			}
		}

		#endregion

		protected override OzFeature[] DoGetDependencies()
		{
            return new OzFeature[] { OzFeatureCommunication.Instance,
			OzFeature_SnapExtension_Gamepad.Instance,
			OzFeature_SnapExtension_Lego.Instance,
			OzFeature_SnapExtension_Database.Instance };
		}

		public void RegisterJS(string resource)
		{
			if (_extensionJSList == null)
				return;

			lock (_extensionJSList)
			{
				if (string.IsNullOrEmpty(resource) || !resource.EndsWith(".js"))
					return;

				// If its not in list
				if (!_extensionJSList.Contains(resource))
					_extensionJSList.Add(resource);
			}
		}

		public List<string> GetExtensionJSList()
		{
			if (_extensionJSList == null)
				return new List<string>();

			lock (_extensionJSList)
				return _extensionJSList.ToList();
		}
	}
}
