/*
 * Schedules checkServicePeriod on the background CPU scheduler under a fixed job name with a
 * ten-minute TimeSpan; the inspector itself is a lazily created, lock-guarded singleton.
 */
using System;

namespace Ozeki
{
	public class OzPBXServicePeriodInspector
	{
		private static OzPBXServicePeriodInspector _instance;
		private static readonly object _sync = new object();

		public void Install()
		{
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzPBXServicePeriodInspector/Check", checkServicePeriod, TimeSpan.FromMinutes(10), false);
		}

		private void checkServicePeriod()
		{
			// Going through GetBestLicense means this check also adds a trial license when none
			// exists.
			bool result = OzFeaturePhoneSystem.Instance.GetBestLicense().IsExpired;
		}

		public static OzPBXServicePeriodInspector Instance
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

					_instance = new OzPBXServicePeriodInspector();
					return _instance;
				}
			}
		}

		protected OzPBXServicePeriodInspector()
		{

		}
	}
}
