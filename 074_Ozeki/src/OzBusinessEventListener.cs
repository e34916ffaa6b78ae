/*
 * Singleton item manager for business procedure triggers. The hub's AddBusiness adds each
 * business's triggers here, and the hub calls Start when it creates itself or is created.
 */
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Send e-mail")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Name = "OzProcedureStep", Namespace = "Ozeki")]
    public class OzBusinessEventListener: OzItemManager<OzBusinessProcedureTrigger>
    {
        static readonly object _sync = new object();
        static OzBusinessEventListener _instance;

        /// <summary>
        /// Starts the listener on a background thread.
        /// </summary>
		public void Start()
        {
            // Runs startSync as a background job, so Start returns at once without waiting for it.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzBusinessEventListener/Start", startSync);
        }
        
        private void startSync()
        {
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain the listener.
        /// </summary>
        private OzBusinessEventListener()
        {
        }

        /// <summary>
        /// Returns the current instance of the business event listener. Creates the object if not created yet.
        /// </summary>
        public static OzBusinessEventListener Instance
        {
            get
            {
                // The outer check avoids taking the lock after creation; the inner check keeps
                // racing threads from creating two listeners.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBusinessEventListener();
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
