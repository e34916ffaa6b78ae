/*
 * Keeps the scheduler's calendar days as a persisted singleton list in which each day's Day value
 * must be unique. Every day that is loaded or added has its DayTypeManager set to the scheduler's
 * day type store, so all days resolve their types against the list the calendar pages use.
 */
using System;
using System.Collections.Generic;
using Ozeki.Extension.Business;
using Ozeki.Base;
using System.Linq.Expressions;
using Ozeki.GPC;
using Ozeki.Common;

namespace Ozeki
{
    public class OzCalendarDayManager_TaskScheduler : OzItemManager<Ozeki.OzCalendarDay>
    {
        private static OzCalendarDayManager_TaskScheduler _instance;
        private static readonly object _sync = new object();

        public static OzCalendarDayManager_TaskScheduler Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzCalendarDayManager_TaskScheduler();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzCalendarDayManager_TaskScheduler()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzCalendarDay), this, true);
            this.AddConstraint_UniqueDate();

            MakePersistent(OzAppScheduler.Instance);
        }

        public void AddConstraint_UniqueDate()
        {
            // Builds a duplicate-rejecting constraint keyed on each item's Day string and attaches
            // it to this manager.
            OzConstraint_RejectDuplicates<OzCalendarDay> rd = new OzConstraint_RejectDuplicates<OzCalendarDay>((LambdaExpression)((Expression<Func<OzCalendarDay, string>>)(x => x.Day)));
            this.AddConstraint(rd);
        }

        /// <summary>
        /// Loaded days get the same day type link as added ones; it is set before the base handler
        /// runs.
        /// </summary>
        public override void CallOnItemsLoaded(IEnumerable<OzCalendarDay> items)
        {
            foreach (OzCalendarDay item in items)
            {
                item.DayTypeManager = OzCalendarDayTypeManager_TaskScheduler.Instance;
            }
            base.CallOnItemsLoaded(items);
        }

        protected override void CallOnItemAdded(OzCalendarDay item)
        {
            item.DayTypeManager = OzCalendarDayTypeManager_TaskScheduler.Instance;
            base.CallOnItemAdded(item);
        }
    }
}
