/*
 * Runs the tray icon as a process-wide feature: it builds the icon provider by reflection, starts
 * it with the feature and releases it on stop. License messages and queued notifications become
 * balloon hints, which are not drawn here but raised as OnBalloonNotification for tray controls to
 * show. Pending notifications are shown at once, kept in a persistent store, and shown again to a
 * matching user a few seconds after login, then removed. Start subscribes to license and login
 * events; stop unsubscribes, and a later start subscribes again.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("TrayIcon")]
    public class OzFeatureTrayIcon : OzFeature
    {
        /// <summary>
        /// Set from outside; while it is null Setup leaves Icon unset and the feature runs without
        /// an icon.
        /// </summary>
        public static Type TrayIconProviderType;
        public IOzTrayIcon Icon;

        private bool _initialized;
        private OzItemManager<OzPendingNotification> pendingNotifications;
        /// <summary>
        /// True while the login subscription and the store are set up; cleared on stop so the next
        /// start subscribes again.
        /// </summary>
        private bool _setup;

        private static OzFeatureTrayIcon _instance;
        private static readonly object _sync = new object();

        public static OzFeatureTrayIcon Instance
        {
            get
            {
                // Double-checked locking: the fast path skips the lock once the instance exists,
                // and the second check inside the lock stops two threads from both creating one.
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureTrayIcon();
                    return _instance;
                }
            }
        }

        private OzFeatureTrayIcon()
        {
            _initialized = false;
        }

        public event EventHandler<OzEventArgs<OzTrayStatusHint>> OnBalloonNotification;

        public OzFeatureTrayIcon Setup()
        {
            if (Icon != null)
                return this;

            if (TrayIconProviderType != null)
                Icon = (IOzTrayIcon)Activator.CreateInstance(TrayIconProviderType);

            return this;
        }

        protected override void DoInitialize()
        {
            if (_initialized)
                return;

            _initialized = true;

            if (Icon == null)
                Setup();

            base.DoInitialize();
        }

        protected override void DoRegisterTypes()
        {
            OzFeatureDesktop.Instance.TrayIcons_Add(typeof(OzGPC_TrayIconSystemNotification));
            base.DoRegisterTypes();
        }

        public void ShowBalloonHint(OzTrayStatusHint notification)
        {
            OnBalloonNotification.Raise(this, new OzEventArgs<OzTrayStatusHint>(notification), null);
        }

        private void subscribeForLicenseMessages()
        {
            OzFeatureLicensing.Instance.OnLicenseMessageNotification += Instance_OnLicenseMessageNotification;
        }

        private void unsubscribeForLicenseMessages()
        {
            OzFeatureLicensing.Instance.OnLicenseMessageNotification -= Instance_OnLicenseMessageNotification;
        }

        private void Instance_OnLicenseMessageNotification(object sender, OzEventArgs<string> e)
        {
            OzTrayStatusHint hint = new OzTrayStatusHint("OzAppLicense_desktop.svg", "License", e.Item);
            ShowBalloonHint(hint);
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureExtensionsPlatform.Instance,
                OzFeatureEmbeddedResources.Instance,
                OzFeatureLicensing.Instance,
                OzFeatureBackground.Instance
            };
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
            // Runs showNotifsOnLogin for the logged-in user's ID 3 seconds after the login, on the
            // background CPU scheduler, not inside the login handler.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                "OzFeatureTrayIcon/Instance_OnLogin",
                new Action(() => showNotifsOnLogin(e.Item.UserID)),
                OzDateTime.Now.AddSeconds(3d),
                true);
        }

        private void showNotifsOnLogin(string userID)
        {
            foreach (OzPendingNotification notif in findNotifications(userID))
                showNotif(notif);
        }

        protected override void DoStop()
        {
            // Login events are dropped before the icon is released; the store itself is kept and
            // reused on the next start.
            destroyPendingNotifications();
            unsubscribeForLicenseMessages();
            if (Icon != null)
                Icon.ReleaseTrayIcon();
        }

        protected override void DoStart()
        {
            // Initialize is called only when no icon exists yet; the icon is then started only if
            // one was created, since TrayIconProviderType may be null.
            if (Icon == null)
                Initialize();

            if (Icon != null)
                Icon.Initialize();

            subscribeForLicenseMessages();
            setupPendingNotifications();
        }

        private void setupPendingNotifications()
        {
            // Runs at most once per start. AddPendingNotification also calls it, so adding before
            // start already creates the store and subscribes to logins.
            if (_setup)
                return;

            _setup = true;
            if (pendingNotifications == null)
                createPendingNotificationManager();
            subscribeForUserLoginEvents();
        }

        private void destroyPendingNotifications()
        {
            unsubscribeForUserLoginEvents();
            _setup = false;
        }

        private void createPendingNotificationManager()
        {
            pendingNotifications = new OzItemManager<OzPendingNotification>();
            pendingNotifications.MakePersistent(new string[] { "AppData", "Desktop", "Notifications", "Notif_" });
        }

        public void AddPendingNotification(OzPendingNotification notif)
        {
            // Creates the store if needed, so adding works even before the feature has started.
            setupPendingNotifications();
            // Removing by ID first replaces an older notification with the same ID instead of
            // keeping both.
            pendingNotifications.Remove(notif.ID, true);
            pendingNotifications.Add(notif);
            // Shown now, and again on the next matching login unless it has expired by then.
            showNotif(notif);
        }

        private void showNotif(OzPendingNotification notif)
        {
            OzTrayStatusHint hint = new OzTrayStatusHint(notif.Icon, notif.Title, notif.Message);
            ShowBalloonHint(hint);
        }

        private List<OzPendingNotification> findNotifications(string user)
        {
            cleanupNotifs();
            List<OzPendingNotification> found = pendingNotifications.Select().Where(x => matchingUser(x, user)).Query();
            // Matched entries leave the store, so each is shown on one login only; one with an
            // empty target goes to the first user who logs in.
            pendingNotifications.Remove(found, true);
            return found;
        }

        private void cleanupNotifs()
        {
            // ValidUntil earlier than now means expired; with the 7-day default, an entry added
            // now is dropped after a week.
            List<OzPendingNotification> expired = pendingNotifications.Select().Where(x => x.ValidUntil < OzDateTime.Now).Query();
            pendingNotifications.Remove(expired, true);
        }

        private bool matchingUser(OzPendingNotification notif, string user)
        {
            // A null or empty target means any user: target "" matches every login, while target
            // "u1" matches only user ID "u1", compared case-sensitively.
            if (string.IsNullOrEmpty(notif.TargetUser))
                return true;

            if (notif.TargetUser == user)
                return true;

            return false;
        }
    }
}
