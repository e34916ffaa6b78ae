using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Reporter manager for the reporter connection. Can start or stop items.
    /// </summary>
    /// <seealso cref="Ozeki.OzItemManager{Ozeki.OzMessageReporter}" />
    public class OzMessageReporterManager : OzItemManager<OzMessageReporter>
    {
        /// <summary>
        /// Lock object used only for creating the singleton.
        /// </summary>
        private static readonly object _sync = new object();
        private static OzMessageReporterManager _instance;

        /// <summary>
        /// Thread-safe singleton
        /// https://csharpindepth.com/articles/Singleton
        /// </summary>
		public static OzMessageReporterManager Instance
		{
			get
			{
			    // Fast path without locking; the second check below, made under the lock, stops
			    // two threads from each building a manager.
			    if( _instance == null )
			    {
			        lock( _sync )
			        {
			        	if (_instance == null)
			        	{
			        		_instance = new OzMessageReporterManager();
			        	}
			        }
			    }

			    return _instance;
			}
		}

        public static bool IsInstanceCreated()
        {
            // Reads the field directly so the check never creates the manager, unlike the Instance
            // getter.
            return _instance != null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzMessageReporterManager"/> class.
        /// </summary>
        protected OzMessageReporterManager()
		{
	        //----------------------------
            // Default item manager
            OzDefaultItemManagerList.SetDefaultItemManager( typeof( OzMessageReporter ), this, true );

            //----------------------------
            // Add constraints
            AddConstraint_UniqueName();

            //----------------------------
            // Confgiure Item manager
            MakePersistent( new string[]{ "Communication",
                "Reporters",
                "Manager",
                "Reporter_" } ); // subdir
        }

        /// <summary>
        /// Starts the connections selected to report. Called on the service
        /// startup event.
        /// </summary>
        public void Start()
        {
            // Works on a queried list, so it visits the reporters present at the moment of the
            // call.
            List<OzMessageReporter> clist = Select().Query();
            foreach (OzMessageReporter rep in clist)
            {
                rep.DoConnect();
            }
        }

        /// <summary>
        /// Stops the connections selected to report. Called on the service
        /// stop event.
        /// </summary>
        public void Stop()
        {
            List<OzMessageReporter> clist = Select().Query();
            foreach (OzMessageReporter rep in clist)
            {
                rep.DoDisconnect();
            }
        }

        #region Call Events Events connection events
        /// <summary>
        /// When connection is created or loaded
        /// </summary>
        /// <param name="item">The <see cref="OzMessageReporter"/> instance containing the event data.</param>
        protected override void CallOnItemAdded(OzMessageReporter item)
        {
			// Connects before the base raises the added event, so listeners see an item that has
			// already tried to connect.
			item.DoConnect();
			base.CallOnItemAdded(item);
        }

        protected override void CallOnItemDeleted(OzMessageReporter item, bool raiseEvent = true)
		{
            // Disconnects before the base removes the item, while the item is still in place.
            item.DoDisconnect();
            base.CallOnItemDeleted(item, raiseEvent);
        }

        /// <summary>
        /// When connection is updated.
        /// </summary>
        /// <param name="item">The instance containing the event data.</param>
        protected override void CallOnItemUpdated(OzMessageReporter item, bool raiseEvent = true)
        {
			// Restarts the connection so the edited settings take effect; the connected flag makes
			// the disconnect a no-op if the reporter was not connected.
			item.DoDisconnect();
            item.DoConnect();
            base.CallOnItemUpdated(item, raiseEvent);
        }

        #endregion
    }
}
