using System;
using System.Linq.Expressions;


namespace Ozeki
{
    /// <summary>
    ///     This class manages the connections (social networks, email, internet, etc.) a user can use. Items in this class
    ///     might be persistent.
    /// </summary>
    [OzA_Icon("OzConnectionManager_icon.svg")]
    [OzA_NiceTypeName("Connections")]
    [OzA_Description("People, devices, networks")]
    public class OzConnectionManager : OzItemManager<OzC>
    {
        /// <summary>
        ///     This object is used to track which connections are busy
        /// </summary>
        public static IOzBusyInspector BusyInspector;

        /// <summary>
        ///     If all is done, schould be changed to true
        /// </summary>
        private bool _started;

        [OzA_List("Name")]
        public override string DisplayName { get { return "Connection registry"; } }

        /// <summary>
        ///     Get a connection by id, allowing localhost.
        ///     If the id fails, try again with the domain.
        /// </summary>
        /// <param name="id">Id of the connection</param>
        /// <param name="domain">>Domain of this connection</param>
        /// <returns>The connection</returns>
        public OzC GetConnectionAllowLocalhost(string id, string domain)
        {
            // The id lookup is tried first, and the domain is used only when neither the id nor
            // its localhost variant matches.
            var c = GetConnectionAllowLocalhost(id);
            if (c != null) return c;
            return GetConnectionAllowLocalhost(domain);
        }

        /// <summary>
        ///     Get a connection by domain and id.
        ///     If Id fails, try again with the domain replaced by localhost.
        /// </summary>
        /// <param name="id">Id of the Connection</param>
        /// <returns>The connection</returns>
        public OzC GetConnectionAllowLocalhost(string id)
        {
            if (ContainsKey(id)) return this[id];

            // When the exact id is missing, the domain part of the id is swapped for localhost and
            // looked up again.
            string id_localhost = CyneTraStrings.changedomainToLocalhost(id);
            if (ContainsKey(id_localhost))
                return this[id_localhost];

            return null;
        }

        /// <summary>
        ///     Find a connection by name
        /// </summary>
        /// <param name="username_at_domain">Gueess the connection name ....</param>
        /// <returns>The connection</returns>
        public OzC FindConnectionByName(string username_at_domain)
        {
            // A hit that is not an OzUser falls through as null here, so only user connections are
            // returned.
            var res = this[username_at_domain] as OzUser;
            if (res != null) return res;

            // A name that already carries a domain gets no localhost fallback, so a miss on the
            // full name is final.
            if (username_at_domain.Contains("@"))
                return null;

            // A bare user name is retried as user@localhost.
            string user = CyneTraStrings.GetUsername(username_at_domain);
            res = this[user + "@localhost"] as OzUser;
            if (res != null)
                return res;
            return null;
        }

        /// <summary>
        ///     Find a connection by name, or create a new connection with such a name
        /// </summary>
        /// <param name="search">descrition of the connection we are looking for</param>
        /// <returns>The connection</returns>
        public OzC FindOrCreateConnection(OzC search)
        {
            // The match is made on NameAtDomain only; when a connection is found, the other fields
            // of search are ignored and the stored connection is returned.
            OzC res = this[search.NameAtDomain];
            if (res != null)
                return res;

            // This Add goes through the constraints and can be refused, but search is returned
            // either way.
            Add(search);
            return search;
        }

        public override string ToString() { return "Connection manager"; }

        public OzGPC_Grid<OzC> AdminGridWithoutFilterCombo(OzEntityDescription EntityDescription)
        {
            // This grid gets the visibility default filter but not the type filter combo that
            // Admin adds.
            var Grid = base.Admin(EntityDescription, OzAdminType.Grid) as OzGPC_Grid<OzC>;
            adjustGridClass(Grid);
            return Grid;
        }

        public override OzGPC Admin(OzEntityDescription EntityDescription, OzAdminType type,
            Expression<Func<OzC, bool>> filter)
        {
            var page = base.Admin(EntityDescription, type, filter);
            switch (type)
            {
                case OzAdminType.GridWithForm:
                    {
                        var form = page as OzGPC_GWF<OzC>;
                        addFilterComboToGrid(form.Grid);
                        break;
                    }
                case OzAdminType.Grid:
                    {
                        var grid = page as OzGPC_Grid<OzC>;
                        addFilterComboToGrid(grid);
                        break;
                    }
            }

            return page;
        }

        private void adjustGridClass(OzGPC_Grid<OzC> Grid)
        {
            // Connections that are not marked Visible are hidden from the grid by default.
            Grid.Filter.Default = x => x.GetVisiblity() == OzVisibility.Visible;
            Grid.IsTableResponsive = false; // don't make connections responsive
        }
        private void addFilterComboToGrid(OzGPC_Grid<OzC> Grid)
        {

            adjustGridClass(Grid);
            // The multi-checkbox filters rows by the connection's nice type name.
            Grid.FilterManager
                .AddMultiCheckbox<OzGPC_ConnectionFilterMultiCheckbox<OzC, string>, string>(
                x => x.EntityDescription.NiceTypeName, "- Filter -");
            return;
        }

        /// <summary>
        ///     Test if connection is busy
        /// </summary>
        /// <param name="c">the connection to test</param>
        /// <returns><em>true</em> if the connection is busy, <em>false</em> otherwise</returns>
        public static bool IsBusy(OzC c) { return BusyInspector != null && BusyInspector.IsBusy(c); }

        /// <summary>
        ///     A connection can only be updated/deleted if it is not busy for some time.
        ///     This method is used to set the <code>BusyInspector</code>'s time
        ///     to the current time. The connection timeout should be bigger than this time period.  Submitted
        ///     operations might require more than a mere asynchronuos call to be invoked.
        ///     For example, in case of a message submitting a file uploads occuring first.
        ///     during such upload,
        ///     the connection busy time willl be repeatedly updated.
        ///     Once the upload succeeds, the message can be submitted to the connection and
        ///     another time update takes place.
        /// </summary>
        /// <param name="c">The connection involved in submitting an operation</param>
        public static void SubmitStarted(OzC c) { if (BusyInspector != null) BusyInspector.SubmitStarted(c); }

        /// <summary>
        ///     Announces an event of giving notification that a connection is connected.
        /// </summary>
        public event EventHandler<OzEventArgs<OzC>> OnConnectionConnected;

        /// <summary>
        ///     This method raises an event that a connection is connected.
        /// </summary>
        /// <param name="c">The event's data contain about connection as an object.</param>
        public void CallOnConnectionConnected(OzC c)
        {
            OzEventArgs<OzC> args = new OzEventArgs<OzC>(c);
            // Raise is used here and not a direct invoke, so the event can be raised when it has
            // no subscribers.
            OnConnectionConnected.Raise(this, args);
        }

        /// <summary>
        ///     Announces an event of giving notification that a connection is disconnected.
        /// </summary>
        public event EventHandler<OzEventArgs<OzC>> OnConnectionDisconnected;

        /// <summary>
        ///     This method raises an event that a connection is disconnected.
        /// </summary>
        /// <param name="c">The event's data contain about connection as an object.</param>
        public void CallOnConnectionDisconnected(OzC c)
        {
            OzEventArgs<OzC> args = new OzEventArgs<OzC>(c);
            OnConnectionDisconnected.Raise(this, args);
        }

        public void OutboxLoaded()
        {
            // The lock makes the all-loaded check and the registration run one caller at a time.
            lock (this)
            {
                foreach (var conn in Select().Query())
                {
                    if (conn.MessagingMode == OzMessagingModeType.NonMessaging)
                        continue;

                    // Leaving on the first messaging connection whose outbox is not loaded means
                    // AllOutboxesLoaded runs only after the last outbox reports in.
                    if (conn.Msg == null)
                        return;
                    if (!conn.Msg.OutboxLoaded)
                        return;
                }
                AllOutboxesLoaded();
            }
        }

        private void AllOutboxesLoaded()
        {
            foreach (var conn in Select().Query())
            {
                if (conn.MessagingMode == OzMessagingModeType.NonMessaging)
                    continue;

                if (conn.Msg == null) continue;
                // Each connection registers as a source at its destinations, which can happen only
                // after every outbox is loaded.
                conn.Msg.AllOutboxesLoaded_RegisterAsSourceAtDestinations();
            }
        }

        /// <summary>
        ///     To be called after all features are inited.
        /// </summary>
        public void Start()
        {
            // _started is set first, so connections added from here on are started and connected
            // by CallOnItemAdded.
            _started = true;
            // Every non-app connection is started in one pass before any connection is connected.
            startCs();
            connectCs();
            startCleanupTimer();
            startScheduleTimer();
        }

        /// <summary>
        ///     To be called before Ozeki exits
        /// </summary>
        public void Stop()
        {
            // The timers are stopped before disconnecting, so cleanup and scheduling do not run
            // against connections that are being torn down.
            stopScheduleTimer();
            stopCleanupTimer();
            disconnectConnections();
        }

        /// <summary>
        ///     This method starts all the connections.
        /// </summary>
        private void startCs()
        {
            ParameterExpression c = Expression.Parameter(typeof(OzC), "c");
            // OzApp connections are left out of the automatic start.
            foreach (var conn in Select().Where(Expression.Lambda<Func<OzC, bool>>(
                Expression.Not(
                 Expression.TypeIs(c, typeof(OzApp))),
                c
              )).Query())
                conn.Start();
        }

        private void connectCs()
        {
            ParameterExpression c = Expression.Parameter(typeof(OzC), "c");
            foreach (var conn in Select().Where(Expression.Lambda<Func<OzC, bool>>(
              Expression.Not(
               Expression.TypeIs(c, typeof(OzApp))),
              c
            )).Query())
            {
                // StartC runs again here for each connection that startCs already started.
                StartC(conn);
                ConnectC(conn);
            }
        }

        /// <summary>
        ///     Start the given connection.
        /// </summary>
        /// <param name="c">The connection to start </param>
        public void StartC(OzC c)
        {
            c.Start(); 

        }

        /// <summary>
        ///     Connect the given connection.
        /// </summary>
        /// <param name="c">The connection to start </param>
        public void ConnectC(OzC c)
        {
            // A connection is connected only when it is not dormant, is not in a configuration
            // error state, has ConnectOnStartup set and is currently DISCONNECTED.
            if (c.ConnectionMode == OzConnectionMode.Dormant) return;

            if (c.Config.ConfigurationState == OzConfigurationState.Error) return;

            if (!c.Config.ConnectOnStartup) return;

            if (c.ConnectionState != OzConnectionState.Disconnected) return;

            c.Connect();
        }

        /// <summary>
        ///     This method stops all the connections.
        /// </summary>
        private void disconnectConnections()
        {
            var lst = Select().Query();
            // Every connection is disconnected before any is disposed, so no connection is
            // disposed while another one is still connected.
            foreach (var conn in lst) disconnectConnection(conn);

            foreach (var conn in lst) disposeConnection(conn);
        }

        private void disconnectConnection(OzC conn)
        {
            try
            {
                if (conn.ConnectionMode == OzConnectionMode.Dormant) return;

                if (conn.Config.ConfigurationState == OzConfigurationState.Error) return;

                if (conn.ConnectionState == OzConnectionState.Connected) conn.DisconnectManaged();
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so one failing connection does not
                // stop the others from being disconnected.
                OzLoggerAdvanced.LogException(e, "An error occured ");
            }
        }

        /// <summary>
        ///     It stops a specified connection.
        /// </summary>
        /// <param name="conn">The connection that will be stopped.</param>
        private void disposeConnection(OzC conn)
        {
            try
            {
                // Each dispose has its own try, so one failure does not skip the remaining
                // connections.
                conn.Dispose();
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured ");
            }
        }

        /// <summary>
        ///     This method starts removing the expired messages, files stored on the system.
        /// </summary>
        private void startCleanupTimer()
        {
            TimeSpan timeout = TimeSpan.FromMinutes(15);
            // The null check keeps a second Start from scheduling a duplicate cleanup entry.
            if (hbeCleanupTimer == null)
                hbeCleanupTimer = OzFeatureBackground.Instance.BackgroundThreadDisk.Schedule
                    (
                     "OzConnectionManager/Cleanup",
                     DoCleanup,
                     timeout);
        }

        /// <summary>
        ///     This method stops removing the expired messages, files stored on the system.
        /// </summary>
        private void stopCleanupTimer()
        {
            if (hbeCleanupTimer != null)
                OzFeatureBackground.Instance.BackgroundThreadDisk.Unschedule(hbeCleanupTimer);

            // The field is cleared so a later Start schedules the cleanup again.
            hbeCleanupTimer = null;
        }

        /// <summary>
        ///     The Cleanup entry in the heart beat thread
        /// </summary>
        private OzHeartBeatEntry hbeCleanupTimer = null;

        /// <summary>
        ///     True while a cleanup is running.
        /// </summary>
        private bool cleanupInProgress = false;

        /// <summary>
        ///     This method starts the cleaning.
        /// </summary>
        private void DoCleanup()
        {
            // This unlocked check is a fast path, and the check is repeated under the lock so that
            // two ticks cannot both claim the run.
            if (cleanupInProgress) return;

            // The lock is taken on the heartbeat entry itself, so it depends on hbeCleanupTimer
            // being non-null while the cleanup runs.
            lock (hbeCleanupTimer)
                if (cleanupInProgress) return;
                else cleanupInProgress = true;

            // Only the flag check is locked; the cleanup itself runs outside the lock.
            cleanupConnections();

            cleanupInProgress = false;
        }

        /// <summary>
        ///     This method cleans up the connections: if any connection exists it will request the cleanup of any connection.
        /// </summary>
        private void cleanupConnections()
        {
            foreach (var c in Select().Query())
                requestConnectionCleanup(c);
        }

        /// <summary>
        ///     After a connection exists it provides a message cleanup.
        /// </summary>
        /// <param name="c">The connection for which we want to perform a cleanup.</param>
        private void requestConnectionCleanup(OzC c)
        {
            DateTime start = OzDateTime.Now;
            try
            {
                // Connections without messaging power are skipped, so Msg is used only when that
                // power is present.
                if (!c.PowerHost.HasPower<OzPowerMessaging>()) return;
                c.Msg.Cleanup();
            }
            catch (Exception e)
            {
                OzLogger.Log(new[] { OzFeatureCommunication.Instance.LogSource, c.LogSource }, LogLevel.DANGER,
                             "Exception while cleaning up " + c.ID + ", " + e.Message);
            }

            // The timing covers failed and skipped runs as well, and any run longer than 10
            // seconds is logged.
            TimeSpan ct = OzDateTime.Now - start;
            if (ct > TimeSpan.FromSeconds(10))
                OzLogger.Log(new[] { OzFeatureCommunication.Instance.LogSource, c.LogSource }, LogLevel.DANGER,
                             "Cleanup for connection " + c.ID + " took longer than expected " + ct);
        }

        /// <summary>
        ///     This method starts the scheduler.
        /// </summary>
        private void startScheduleTimer()
        {
            // The scheduler runs every minute, while cleanup runs every 15 minutes.
            if (hbeScheduleTimer == null)
                hbeScheduleTimer = OzFeatureBackground.Instance.BackgroundThreadDisk.Schedule
                    (
                     "OzConnectionManager/Schedule",
                     DoSchedule,
                     TimeSpan.FromMinutes(1));
        }

        /// <summary>
        ///     This method stops the scheduler.
        /// </summary>
        private void stopScheduleTimer()
        {
            if (hbeScheduleTimer != null)
                OzFeatureBackground.Instance.BackgroundThreadDisk.Unschedule(hbeScheduleTimer);

            hbeScheduleTimer = null;
        }


        /// <summary>
        ///     This method preforms the scheduler for the connections.
        /// </summary>
        private void DoSchedule()
        {
            // This uses the same double-checked flag pattern as DoCleanup, here locking on
            // hbeScheduleTimer.
            if (ScheduleInProgress) return;

            lock (hbeScheduleTimer)
                if (ScheduleInProgress) return;
                else ScheduleInProgress = true;

            ScheduleConnections();

            ScheduleInProgress = false;
        }

        /// <summary>
        ///     This method schedules the connections: if any connection exists it will request the scheduling of any
        ///     connection.
        /// </summary>
        private void ScheduleConnections()
        {
            foreach (var c in Select().Query())
                requestConnectionSchedule(c);
        }

        /// <summary>
        ///     After a connection exists it provides a message scheduling.
        /// </summary>
        /// <param name="c">The connection for which we want to perform a scheduling.</param>
        private void requestConnectionSchedule(OzC c)
        {
            DateTime start = OzDateTime.Now;
            try
            {
                if (!c.PowerHost.HasPower<OzPowerMessaging>()) return;
                c.Msg.Schedule();
            }
            catch (Exception e)
            {
                OzLogger.Log(new[] { OzFeatureCommunication.Instance.LogSource, c.LogSource }, LogLevel.DANGER,
                             "Exception while cleaning up " + c.ID + ", " + e.Message);
            }

            TimeSpan ct = OzDateTime.Now - start;
            if (ct > TimeSpan.FromSeconds(10))
                OzLogger.Log(new[] { OzFeatureCommunication.Instance.LogSource, c.LogSource }, LogLevel.DANGER,
                             "Schedule for connection " + c.ID + " took longer than expected " + ct);
        }

        /// <summary>
        ///     The Schedule entry in the heart beat thread
        /// </summary>
        private OzHeartBeatEntry hbeScheduleTimer = null;

        /// <summary>
        ///     True while a scheduling is running.
        /// </summary>
        private bool ScheduleInProgress = false;

        /// <summary>
        ///     This static field is used to have just one instance of this class
        /// </summary>
        private static volatile OzConnectionManager _instance;

        /// <summary>
        ///     A static property that gives back the declared static field of this class.
        /// </summary>
        public static OzConnectionManager Instance
        {
            get
            {
                // The instance is created lazily with a double check, and persistence is set up
                // and the default connections are created before the instance is returned.
                if (_instance != null) return _instance;

                lock (_sync)
                {
                    if (_instance != null) return _instance;

                    var instance = new OzConnectionManager();
                    // Persistence is set up before createDefaultCs, so the lookup for
                    // Any@localhost can see stored connections.
                    instance.makePersistent();
                    instance.createDefaultCs();
                    _instance = instance;
                }

                return _instance;
            }
        }

        /// <summary>
        ///     A static property that checks if the instance is created
        /// </summary>
        public static bool InstanceCreated  { get { return _instance != null; } }

        /// <summary>
        ///     The constructor of the class
        /// </summary>
        private OzConnectionManager()
        {
            // The lock constraint and the duplicate-ID constraint are registered on every add,
            // update and remove that goes through this manager.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzC), this, false);
            AddConstraint(new OzConstraint_LockConnection());
            Expression<Func<OzC, string>> toCheck = x=> x.ID;
            AddConstraint(new OzConstraint_RejectDuplicates<OzC>(toCheck));
        }

        /// <summary>
        ///     This method makes the instance persistent adding the filename with the given specifications.
        /// </summary>
        private void makePersistent() { MakePersistent("Communication", "Connections", "C_"); }

        /// <summary>
        ///     This method creates the default connections.
        /// </summary>
        private void createDefaultCs()
        {
            createAnyC();
        }

        /// <summary>
        ///     Create any user accessable.
        /// </summary>
        private void createAnyC()
        {
            // Any@localhost is created only when it is missing, so restarts do not add it twice.
            if (this["Any@localhost"] != null) return;

            var ms = new OzC_Any { Name = "Any", Domain = "localhost" };
            Add(ms);
        }

        /// <summary>
        ///     Adds a connection, refusing a second instance of a type that allows only one instance.
        /// </summary>
        /// <param name="item">The connector given as a parameter.</param>
        /// <param name="eventMode">Insert or update method happened as an updated event.</param>
        /// <param name="errorMessage">If the connection fails, because of an error in the settings, it will be added to this string.</param>
        /// <returns>True or false whether the connection was successful or not.</returns>
        public override bool MasterAdd(OzC item, OzUpdateEventType eventMode, out string errorMessage)
        {
            Type t = item.GetType();
            // For singleton types, any stored item whose exact runtime type equals the new item's
            // type blocks the add, while subclasses are not counted.
            if (OzA_Class.IsSingleTon(item))
            {
                var q = Select();
                ParameterExpression x = Expression.Parameter(typeof(OzC), "x");
                if (q.Where(Expression.Lambda<Func<OzC, bool>>(
                   Expression.Equal(
                     Expression.Call(x, typeof(object).GetMethod("GetType", new Type[] { }), Array.Empty<Expression>()),
                     Expression.Constant(t, typeof(Type)),
                     false,
                     typeof(Type).GetMethod("op_Equality", new[] { typeof(Type), typeof(Type) })
                   ),
                   x

                  )).Query().Count > 0)
                {
                    errorMessage = "Cannot add item, because only one instance is allowed of this type";
                    OzLogger.Log(LogSource, LogLevel.WARN,
                                 "Could not add item '" + item.ID + "' " + errorMessage);
                    CallOnItemAddFailed(item, errorMessage);
                    return false;
                }
            }

            // The base add applies the registered constraints after the singleton check.
            return base.MasterAdd(item, eventMode, out errorMessage);
        }
        protected override void CallOnItemUpdated(OzC item, bool raiseEvent = true)
        {
            base.CallOnItemUpdated(item, raiseEvent);
            if (raiseEvent) item.CallOnUpdated(OzUpdateEventType.Updated);
        }

        protected override void CallOnItemAdded(OzC item)
        {
            item.CallOnUpdated(OzUpdateEventType.Added);
            // Before Start, items are only stored, because Start later starts and connects all of
            // them.
            if (_started) {
                item.Start();
                ConnectC(item);
            }


            base.CallOnItemAdded(item);
        }

        protected override void CallOnItemDeleted(OzC item, bool raiseEvent = true)
        {
            // The powers are prepared for uninstall before the delete event, and the item is
            // disposed only after the event handlers have run.
            item.PrepareForUninstall();
            if (raiseEvent) item.CallOnUpdated(OzUpdateEventType.Deleted);
            base.CallOnItemDeleted(item, raiseEvent);
            item.Dispose();
        }

        private static readonly object _sync = new object();
    }
}
