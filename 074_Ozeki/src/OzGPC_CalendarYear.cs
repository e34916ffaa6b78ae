/*
 * Lays out a year as a 4 by 3 table of month calendars. The constructor or SetYear stores the
 * requested year, and the months are built lazily. IndexB and SetYear call displayYear, which
 * rebuilds only when the stored year differs from the one on screen, detaching and disposing the
 * old months first. Each month receives the two day managers and forwards its day selections
 * through OnDaySelected. Dispose tears the months down before the base component.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_CalendarYear : OzGPC_Table
    {
        const string _calendarTable = "CalendarTable";

        public OzItemManager<OzCalendarDayType> DayTypeManager;
        public OzItemManager<OzCalendarDay> DayManager;

        object _lock;
        int _year;
        /// <summary>
        /// Starts at 0, so the first render builds the months unless the year is 0.
        /// </summary>
        int _displayedYear;

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("Calendar.css"));
            return list;
        }


        public OzGPC_CalendarYear(int year) : base(4, 3)
        {
            AddClass(_calendarTable);
            _year = year;
            _lock = new object();
        }

        public void SetYear(int year)
        {
            _year = year;
            displayYear();
        }

        private void displayYear(int year)
        {
            lock (_lock)
            {
                // Months fill row by row: cell (i, j) gets month 3*i + j + 1, so (1, 2) holds June
                // and (3, 0) holds October.
                int m = 1;
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        OzGPC_CalendarMonth monthCalendar = new OzGPC_CalendarMonth(year, m++);
                        // The managers are copied when the months are built, so they must be
                        // assigned before the first render or SetYear call.
                        monthCalendar.DayTypeManager = DayTypeManager;
                        monthCalendar.DayManager = DayManager;
                        monthCalendar.OnDaySelected += CallOnDaySelected;
                        this[i, j].Element = monthCalendar;
                    }
                }
            }
        }

        private void disposeYear()
        {
            lock (_lock)
            {
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        var monthCalendar = this[i, j]?.Element as OzGPC_CalendarMonth;
                        if (monthCalendar != null)
                        {
                            // Unhooking before disposal keeps the discarded months from raising
                            // selections through this table.
                            monthCalendar.OnDaySelected -= CallOnDaySelected;
                            monthCalendar.Dispose();
                        }
                    }
                }
            }
        }

        public event EventHandler<OzEventArgs<OzAjaxUpdateArgs, OzCalendarDay>> OnDaySelected;
        private void CallOnDaySelected(object sender, OzEventArgs<OzAjaxUpdateArgs, OzCalendarDay> e)
        {
            OnDaySelected.Raise(this, e);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            displayYear();
            base.IndexB(r);
        }

        private void displayYear()
        {
            if (_displayedYear == _year)
            {
                return;
            }
            // disposeYear and displayYear(int) take _lock again; Monitor locks are reentrant, so
            // nesting them here does not block.
            lock (_lock)
            {
                if (_displayedYear == _year)
                {
                    return;
                }
                _displayedYear = _year;
                disposeYear();
                displayYear(_displayedYear);
            }
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }
                disposeYear();
                base.Dispose();
            }
        }
    }
}
