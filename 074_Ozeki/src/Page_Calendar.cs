/*
 * Builds a calendar editing page: a year combo box and a year calendar, with a container for an
 * edit form beside them. Changing the combo, or rendering the page, moves the calendar to the
 * selected year. Selecting a day disposes any previous form and builds a new one for that day. A
 * modify event stores the day through DayManager when it has day types, recolours its cell, hides
 * the form and calls MasterUpdate; a cancel only hides the form. Dispose unhooks and releases the
 * form, the combo and the calendar.
 */
using System;

namespace Ozeki
{
    public class Page_Calendar : OzGPC_List
    {
        /// <summary>
        /// Static, so FormOnModify is serialized across all calendar pages, not just this one.
        /// </summary>
        static readonly object _sync = new object();
        public int FirstYear;
        public OzItemManager<OzCalendarDayType> DayTypeManager;
        public OzItemManager<OzCalendarDay> DayManager;
        OzGPC_ComboBox _calendarsComboBox;
        OzGPC_CalendarYear _calendar;
        OzGPC_GForm _form;

        OzGPC_Container _containerForm;
        public Page_Calendar(OzItemManager<OzCalendarDayType> dayTypeManager, OzItemManager<OzCalendarDay> dayManager, int firstyear = 0)
        {
            this.DayTypeManager = dayTypeManager;
            this.DayManager = dayManager;
            // Zero or a negative value makes the combo start at the current year.
            this.FirstYear = firstyear;
            this.Orientation = OzListItemType.Horizontal;
            this.CSS.Box.Margin = "auto";
            this.CSSUpdate();
            var container = new OzGPC_List();

            int yearBase = OzDateTime.Now.Year;
            // The calendar and the combo must exist before the lines below place them in the
            // layout and subscribe to the calendar.
            createCalendar(yearBase);
            createCalendarCombo(yearBase);

            var comboBoxLine = new OzGPC_List();
            comboBoxLine.Orientation = OzListItemType.Horizontal;
            comboBoxLine.AddItems(new OzGPC_Label("Calendar:", "20px", true), _calendarsComboBox);
            comboBoxLine.CSS.Box.Margin = "10px auto 20px auto";
            comboBoxLine.CSSUpdate();

            container.Add(comboBoxLine);
            container.Add(_calendar);
            container.CSS.Box.MarginLeft = "20px";
            container.CSS.Box.MarginTop = "5px";
            container.CSSUpdate();
            this.Add(container);

            _containerForm = new OzGPC_Container();
            this.Add(_containerForm);

            _calendar.OnDaySelected += OnDaySelected;

        }

        private void createCalendarCombo(int year)
        {
            _calendarsComboBox = new OzGPC_ComboBox("Years");
            int y = FirstYear;
            // With FirstYear 0 the options run from the current year Y through Y + 79, giving 80
            // entries; a FirstYear of Y - 10 gives 90.
            if (y < 1)
            {
                y = year;
            }
            for (int i = y; i < year + 80; i++)
            {
                _calendarsComboBox.AddOption(i.ToString());
            }
            // Preselects the current year, which matches the year the calendar was created with.
            _calendarsComboBox.Value = year.ToString();
            _calendarsComboBox.OnInputValueChanged += CalendarsComboBox_OnInputValueChanged;
            _calendarsComboBox.CSS.Box.Height = "20px";
            _calendarsComboBox.CSSUpdate();
        }

        private void createCalendar(int year)
        {
            _calendar = new OzGPC_CalendarYear(year);
            _calendar.DayTypeManager = DayTypeManager;
            _calendar.DayManager = DayManager;
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            base.IndexB(requestParams);
            // Runs after the base render and moves the calendar to the selected option; SetYear
            // rebuilds only when that year differs from the displayed one.
            GetComboBoxYear();
        }

        private void OnDaySelected(object sender, OzEventArgs<OzAjaxUpdateArgs, OzCalendarDay> e)
        {
            var c = e.Item2;
            InitForm(c);
        }

        private void CalendarsComboBox_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            // Non-numeric input is ignored, and the calendar stays on its year.
            if (!int.TryParse(e.Item, out int year))
            {
                return;
            }
            _calendar.SetYear(year);
            _calendar.Refresh();
        }

        private void InitForm(OzCalendarDay item)
        {
            // The old form is unhooked and disposed before a new one replaces it, so only the
            // current form's events reach this page.
            FormDispose();
            CreateForm(item);
            _containerForm.Content = _form;
            _containerForm.Refresh();
        }

        private OzGForm_Style createFormStyle()
        {
            var style = new OzGForm_Style();
            style.ButtonType = OzButtonSet.OkCancel;
            style.IsTabcontrolEnabled = false;

            return style;
        }

        private void CreateForm (OzCalendarDay item)
        { 
            OzFormFactory factory = new OzFormFactory();
            var style = createFormStyle();

            _form = factory.Create(item, style);
            _form.OnModify += FormOnModify;
            _form.OnCancel += FormOnCancel;
            _form.CSS.Box.MarginTop = "68px";
            _form.CSS.Box.Width = "350px";
            _form.CSSUpdate();
        }

        private void FormOnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            FormDisplayNone();
        }

        private void FormOnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            lock (_sync)
            {
                // The form may hand back another item type; anything other than a calendar day is
                // ignored.
                if (!(e.Item is OzCalendarDay))
                {
                    return;
                }
                var item = e.Item as OzCalendarDay;
                // A day is added to DayManager only when it has at least one day type; otherwise
                // only the refresh, hide and MasterUpdate steps run.
                if (item.DayType != null && item.DayType.Count != 0)
                {
                    DayManager.Add(item);
                }
                DayReflesh(item);
                FormDisplayNone();
                DayManager.MasterUpdate(item, false);
            }
        }

        private void DayReflesh(OzCalendarDay item)
        {
            if (_calendar == null || _calendar.Records == null)
            {
                return;
            }
            if (!DateTime.TryParse(item.Day, out DateTime date))
            {
                return;
            }
            // Maps the month onto the 4 by 3 table: October gives id 9, row 3 and column 0, the
            // same cell the calendar fills with month 10.
            int id = date.Month - 1;
            int row = id / 3;
            int col = id - row * 3;
            var month = _calendar[row, col].Element as OzGPC_CalendarMonth;
            if (month == null)
            {
                return;
            }
            // Days is indexed from zero, so day 15 is entry 14.
            var gpcDay = month.Days[date.Day - 1];
            // The key passed has the form "yyyy.MM.dd.", with a trailing dot.
            month.SetDayColor(date.ToString("yyyy.MM.dd."), gpcDay);
            gpcDay.Refresh();
        }

        private void GetComboBoxYear()
        {
            int year = 0;
            if (_calendarsComboBox == null ||
                _calendarsComboBox.SelectedOption == null)
            {
                return;
            }
            if (_calendar == null)
            {
                return;
            }
            // The text of the selected option is parsed; if parsing fails, the calendar is left as
            // it is.
            if (!int.TryParse(_calendarsComboBox.SelectedOption.Value, out year))
            {
                return;
            }

            _calendar.SetYear(year);
            _calendar.Refresh();
        }

        private void FormDisplayNone()
        {
            if (_form == null)
            {
                return;
            }
            // Hides the form but keeps it alive; it is disposed only when another day is selected
            // or the page is disposed.
            _form.CSS.Box.Display = BoxDisplay.None;
            _form.CSSUpdate();
            _form.Refresh();
        }

        private void FormDispose()
        {
            if (_form == null)
            {
                return;
            }
            _form.OnModify -= FormOnModify;
            _form.OnCancel -= FormOnCancel;
            _form.Dispose();
            // Cleared so that later hide and dispose calls see no form.
            _form = null;
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }
            // IsDisposed is checked again under SYNC, so two concurrent Dispose calls release the
            // children only once.
            lock (SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }
                FormDispose();
                if (_calendarsComboBox != null)
                {
                    _calendarsComboBox.OnInputValueChanged -= CalendarsComboBox_OnInputValueChanged;
                    _calendarsComboBox.Dispose();
                    _calendarsComboBox = null;
                }
                if (_calendar != null)
                {
                    _calendar.OnDaySelected -= OnDaySelected;
                    _calendar.Dispose();
                    _calendar = null;
                }
                if (_containerForm != null)
                {
                    _containerForm.Dispose();
                    _containerForm = null;
                }
                
                base.Dispose();
            }
        }
    }
}
