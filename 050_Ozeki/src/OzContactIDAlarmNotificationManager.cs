/*
 * Single lazily created manager that stores OzContactIDAlarmNotification items as persistent files
 * and registers itself as the default manager for that type.
 */
using Ozeki;


namespace Ozeki
{
	public class OzContactIDAlarmNotificationManager
		: OzItemManager<OzContactIDAlarmNotification>
	{
		static OzContactIDAlarmNotificationManager _instance;

		static readonly object sync = new object();

		public static OzContactIDAlarmNotificationManager Instance
		{
			get
			{
                CreateInstance();

                return _instance;
			}
		}

		/// <summary>
		/// Double-checked locking so only one manager, and one persistence setup, is ever created.
		/// </summary>
		public static void CreateInstance()
		{
			if (_instance == null)
			{
				lock (sync)
				{
					if (_instance == null)
					{
						_instance = new OzContactIDAlarmNotificationManager();
					}
				}
			}
		}

        /// <summary>
        /// Private so Instance is the only way in; items persist under the given AppData path with
        /// file prefix "CIDN_", and the manager becomes the default item manager for notifications.
        /// </summary>
        private OzContactIDAlarmNotificationManager()
		{
			MakePersistent("AppData", "AlarmSystemServer", "ContactIDAlarmNotifications", "CIDN_");

			OzDefaultItemManagerList.SetDefaultItemManager
					(typeof(OzContactIDAlarmNotification), this, true);
		}
	}
}
