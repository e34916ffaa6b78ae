/*
 * Stores the welcome messages in a persistent, single-instance item manager that carries a
 * duplicate-rejecting constraint on Order and supplies three default entries.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzWelcomeMessageManager : OzItemManager<OzWelcomeMessage> 
    {
        /// <summary>
        /// A multithread safe singleton implementation with double check locking optimalization
        /// </summary>
        private static object _sync = new object();
        private static OzWelcomeMessageManager _instance;
        public static OzWelcomeMessageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzWelcomeMessageManager();
                            // Persistence is set up inside the lock right after construction, so
                            // it runs once for the single instance.
                            _instance.MakePersistent(OzAppSMSWall.Instance);
                        }
                    }
                }

                return _instance;
            }
        }

        private OzWelcomeMessageManager()
        {
            AddConstraint_UniqueOrder();
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzWelcomeMessage), this, true);
        }

        public override List<OzWelcomeMessage> CreateDefaultEntries()
        {
            // The defaults use orders 1, 2 and 3, which are distinct under the Order constraint
            // added in the constructor.
            return new List<OzWelcomeMessage>()
            {
                new OzWelcomeMessage("Welcome to Ozeki SMS Wall! Now you can display SMS messages on a projector") { Order = 1 },
                new OzWelcomeMessage("All you need to do is to setup a connection to the mobile network") { Order = 2 },
                new OzWelcomeMessage("Your audiance will love this way of communication. Give it a try! ") { Order = 3 }
            };
        }

        public void AddConstraint_UniqueOrder()
        {
            // The constraint is keyed on the Order value chosen by this expression, so the
            // duplicate check compares those integers.
            OzConstraint_RejectDuplicates<OzWelcomeMessage> constraint = new OzConstraint_RejectDuplicates<OzWelcomeMessage>((System.Linq.Expressions.Expression<Func<OzWelcomeMessage, int>>)(x => x.Order));
            this.AddConstraint(constraint);
        }
    }
}
