/*
 * Singleton feature that owns the tray icon provider and a persistent store of pending
 * notifications. Setup builds the provider from TrayIconProviderType once. DoStart makes sure it
 * exists and initializes it, and DoStop releases it. AddPendingNotification stores a notification
 * and shows it at once through OnBalloonNotification. Three seconds after a user logs in, stored
 * notifications that match that user are shown again and removed, after expired ones are purged.
 * DoRegisterTypes registers OzGPC_TrayIconSystemNotification, which listens to
 * OnBalloonNotification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
	[Ozeki.OzA_NiceTypeName("TrayIcon")]
	public class OzFeatureTrayIcon : OzFeature
	{
        /// <summary>
        /// Must be set before Setup runs and must implement IOzTrayIcon, otherwise the cast fails.
        /// While it is null, Icon stays null and every Icon call below is skipped.
        /// </summary>
        public static Type TrayIconProviderType = null;

        public IOzTrayIcon Icon;

        private bool _initialized = false;

        #region Public Methods

        /// <summary>
        /// Created on first use by setupPendingNotifications and kept across stop and start,
        /// because destroyPendingNotifications does not discard it.
        /// </summary>
        private OzItemManager<OzPendingNotification> pendingNotifications;
        
        /// <summary>
        /// Call this if you need the trayicon and statushint services
        /// before OzFeatureTrayIcon starts. All services are set up and
        /// ready to use right after the call.
        /// </summary>
        public OzFeatureTrayIcon Setup()
        {
            // Returns early so repeated calls keep the same provider instance instead of creating
            // a new one.
            if (Icon != null)
            {
                return this;
            }
            if (TrayIconProviderType != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor on the
                // provider type.
                Icon = (IOzTrayIcon)Activator.CreateInstance(TrayIconProviderType);                
            }
            return this;
        }
        #endregion

		#region Overrides

		protected override void DoInitialize()
        {
            // Runs the body only once per instance, even if the feature is initialized again.
            if (_initialized)
            {
                return;
            }
            _initialized = true;

            if (Icon == null)
            {
                this.Setup();
            }

            base.DoInitialize();
		}

		protected override void DoRegisterTypes()
		{
			// Registers the notification tray icon control with the desktop feature; that control
			// subscribes to OnBalloonNotification when it is constructed.
			OzFeatureDesktop.Instance.TrayIcons_Add(typeof(OzGPC_TrayIconSystemNotification));

			base.DoRegisterTypes();
		}


		#endregion

		#region Events

		/// <summary>
		/// Raised when the trayicon wants to display a balloon (eg. a chat sub dialog).
		/// </summary>
        public event EventHandler<OzEventArgs<OzTrayStatusHint>> OnBalloonNotification;

		/// <summary>
		/// Only subscribers of OnBalloonNotification receive the hint; this method does not touch
		/// Icon.
		/// </summary>
		public void ShowBalloonHint(OzTrayStatusHint notification)
		{
			this.OnBalloonNotification.Raise(this, new OzEventArgs<OzTrayStatusHint>(notification));
        }

        #endregion


        #region Dependencies

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] {
                OzFeatureExtensionsPlatform.Instance,
                OzFeatureEmbeddedResources.Instance,
                OzFeatureBackground.Instance };
        }
        #endregion

        #region Pending Notification

        /// <summary>
        /// Guard flag: the manager is created once and the login handler subscribed at most once per start.
        /// </summary>
        private bool _setup = false;
        private void setupPendingNotifications()
        {
            // Guard against a second start subscribing Instance_OnLogin twice, which would replay
            // each notification twice per login.
            if (_setup)
            {
                return;
            }
            _setup = true;

            if (pendingNotifications == null)
            {
                createPendingNotificationManager();
            }
            subscribeForUserLoginEvents();
        }

        /// <summary>
        /// Only unsubscribes and resets the guard. Stored notifications stay, so the next start
        /// reuses them.
        /// </summary>
        private void destroyPendingNotifications()
        {
            unsubscribeForUserLoginEvents();
            _setup = false;
        }

        private void createPendingNotificationManager()
        {
            pendingNotifications = new OzItemManager<OzPendingNotification>();
            pendingNotifications.MakePersistent("AppData", "Desktop", "Notifications", "Notif_");
        }


        /// <summary>
        /// Calls setupPendingNotifications itself, so it also works before DoStart. The
        /// notification is shown immediately whatever its TargetUser, and it is also kept for
        /// replay at login.
        /// </summary>
        public void AddPendingNotification(OzPendingNotification notif)
        {
            setupPendingNotifications();

            //only one notification is stored per ID
            pendingNotifications.Remove(notif.ID, true);
            pendingNotifications.Add(notif);

            //instantly show the notification
            showNotif(notif);
        }

        private void showNotif(OzPendingNotification notif)
        {
            var msg = new OzTrayStatusHint(notif.Icon, notif.Title, notif.Message);
            ShowBalloonHint(msg);
        }

        /// <summary>
        /// Returns and deletes the matching notifications, so each one is replayed at most once.
        /// Example: stored targets "alice", "" and "bob"; for "alice" the first two are returned
        /// and removed, and "bob" stays.
        /// </summary>
        private List<OzPendingNotification> findNotifications(string user)
        {
            //clean up invalid ones first
            cleanupNotifs();

            var notifs = pendingNotifications.Select().
                Where(x => matchingUser(x, user)).
                Query();

            pendingNotifications.Remove(notifs, true);
            return notifs;
        }

        private void cleanupNotifs()
        {
            // Anything whose ValidUntil is already past is deleted; by default this is seven days
            // after the notification was created.
            var expired = pendingNotifications.Select().
                Where(x => x.ValidUntil < OzDateTime.Now).
                Query();

            pendingNotifications.Remove(expired, true);
        }

        private bool matchingUser(OzPendingNotification notif, string user)
        {
            // A null or empty target addresses every user.
            if (string.IsNullOrEmpty(notif.TargetUser))
            {
                //targeted to general
                return true;
            }
            // Otherwise the target must equal the login UserID exactly, including case.
            if (notif.TargetUser == user)
            {
                return true;
            }
            return false;
        }


        private void subscribeForUserLoginEvents()
        {
            OzFeatureAuthentication.Instance.OnLogin += Instance_OnLogin;
        }

        private void unsubscribeForUserLoginEvents()
        {
            OzFeatureAuthentication.Instance.OnLogin -= Instance_OnLogin;
        }

        private void Instance_OnLogin(object sender, OzEventArgs<OzHttpSession> e)
        {
            // Replay is deferred by three seconds onto the background CPU scheduler, so the login
            // handler returns without waiting for it. The session's UserID is read inside the
            // scheduled action.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                "OzFeatureTrayIcon/Instance_OnLogin",
                () =>
                {
                    showNotifsOnLogin(e.Item.UserID);
                },
                OzDateTime.Now.AddSeconds(3),
                true);
        }


        private void showNotifsOnLogin(string userID)
        {
            var notifs = findNotifications(userID);
            foreach (var item in notifs)
            {
                showNotif(item);
            }
        }




        #endregion
        #region Overrides

        protected override void DoStart()
        {
            // Without a provider yet, the feature's Initialize runs first; the provider is then
            // initialized only if one exists.
            if (Icon == null)
            {
                this.Initialize();
            }
            if (Icon != null)
            {
                Icon.Initialize();
            }

            setupPendingNotifications();
        }

        protected override void DoStop()
        {
            // Unsubscribes from logins before releasing the icon, so no replay is scheduled while
            // the feature is stopping.
            destroyPendingNotifications();
            if (Icon != null)
            {
                Icon.ReleaseTrayIcon();
            }
        }

		#endregion

		#region Singleton Pattern
		public static OzFeatureTrayIcon Instance
        {
            get
            {
                // Double-checked locking: the fast path skips the lock once the instance exists,
                // and the second check under _sync stops two threads from both creating one.
                if (_instance != null) return _instance;

                lock (_sync)
                {
                    if (_instance != null) return _instance;

                    _instance = new OzFeatureTrayIcon();
                }
                return _instance;
            }
        }

        private static readonly object _sync = new Object();

        private static OzFeatureTrayIcon _instance;

        private OzFeatureTrayIcon()
		{
            _initialized = false;
        }

        #endregion
    }
}
