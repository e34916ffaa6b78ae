/*
 * Renders a month as a seven-column table of day cells and builds form inputs on top of it.
 * OzGPC_CalendarMonth lays out blank and day cells on first render. It colours each day from the
 * DayManager and DayTypeManager records for its date. It turns a day click into an OnDaySelected
 * event carrying the matching or a new OzCalendarDay. OzGPC_MonthPlanner swaps in checkbox day
 * cells and converts between them and a string array of ticked and locked day numbers.
 * OzGPC_RadioSelect and the two managed items keep a single choice in a string array by prefixing
 * it with an asterisk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Display calendar month
	/// </summary>
	public class OzGPC_CalendarMonth: OzGPC_Table
	{
		/// <summary>
		/// Static, so every month instance shares one lock; SetDayColor holds it while it queries
		/// DayManager and may remove records from it.
		/// </summary>
		static readonly object _sync= new object();

		const string _nullClass = "PerpetualCalendarNull";
		const string _headerClass = "PerpetualCalendarHeader";
		const string _monthClass = "PerpetualCalendarTableMonth";

		//Day column titles
		static System.Array _dayOfWeek = getDaysOfWeekFirstMonday();

		//type must inherit from OzGPC_CalendarDay
		//type must have one public constructor that contains only a DateTime argument
		public Type DateGPCType;

		//gets or sets the days option types
		public OzItemManager<OzCalendarDayType> DayTypeManager;

		//gets or sets the manager of the specially selected days
		public OzItemManager<OzCalendarDay> DayManager;

		/// <summary>
		/// Filled by createDay during layout and null until then, so selectDays and
		/// updateHostValues need the month to be displayed first; Dispose empties and nulls it.
		/// </summary>
		public List<OzGPC_CalendarDay> Days;

		/// <summary>
		/// First day of the shown month; only its year and month drive the layout.
		/// </summary>
		DateTime time;

		/// <summary>
		/// DateTime throws for a month outside 1 to 12 or a year outside its supported range.
		/// </summary>
		public OzGPC_CalendarMonth(int year, int month)
		{
			DateGPCType= typeof(OzGPC_CalendarDay);
			time= new DateTime(year, month, 1);
		}

		/// <summary>
		/// Set year and month of OzGPC_CalendarMonth
		/// </summary>
		/// <param name="year"></param>
		/// <param name="month"></param>
		public void SetYearAndMonth(int year, int month)
		{
			// Also resets the day cell type, so a caller wanting another type must set DateGPCType
			// after this call, as OzGPC_MonthPlanner.SetValue does. Rows already built are not
			// rebuilt.
			DateGPCType= typeof(OzGPC_CalendarDay);
			time= new DateTime(year, month, 1);
		}

		/// <summary>
		/// Leaves time at default(DateTime) and DateGPCType null, so SetYearAndMonth must run
		/// before the month is laid out.
		/// </summary>
		public OzGPC_CalendarMonth()
		{
		}

		/// <summary>
		/// Builds a cell through reflection, so DateGPCType needs a public constructor taking one
		/// DateTime. Hooks its selection to OnClick_Day, records it in Days for disposal, and
		/// colours it by the "yyyy.MM.dd." key that OnClick_Day also searches.
		/// </summary>
		public OzGPC createDay(DateTime dateOfDay)
		{
			OzGPC_CalendarDay day= Activator.CreateInstance(DateGPCType, new object[] { dateOfDay }) as OzGPC_CalendarDay;

			day.OnSelected+= OnClick_Day;
			Days.Add(day);

			SetDayColor(day.DayDate.ToString("yyyy.MM.dd."), day);

			return day;
		}

		/// <summary>
		/// This event will be come from the day of month.
		/// If this month is selected.
		/// </summary>
		private void OnClick_Day(object sender, OzAjaxUpdateArgs e)
		{
			OzGPC_CalendarDay day= (OzGPC_CalendarDay)sender;

			string datestr= day.DayDate.ToString("yyyy.MM.dd.");

			OzCalendarDay item;

			if(DayManager != null)
			{
				// Finds the stored record by its day string; the first match wins. Without a
				// record or without a DayManager, a fresh OzCalendarDay keyed by the date is
				// handed out and is not added to the manager here.
				List<OzCalendarDay> calendar= DayManager.
					Select().
					Where(x => x.Day == datestr).
					Query();

				if(calendar.Count> 0)
					item= calendar[0];
				else
					item= new OzCalendarDay(datestr);
			}
			else
				item= new OzCalendarDay(datestr);

			// Every item passed to OnDaySelected carries this month's DayTypeManager, including
			// one just created.
			item.DayTypeManager= DayTypeManager;

			CallOnDaySelected(e, item);
		}

		/// <summary>
		/// Empty placeholder cell used before day 1 and after the last day.
		/// </summary>
		OzGPC DayNull()
		{
			OzGPC container= new OzGPC_Container();
			container.AddClass(_nullClass);
			return container;
		}

		static Array getDaysOfWeek()
		{
			return typeof(DayOfWeek).GetEnumValues();
		}

		static Array getDaysOfWeekFirstMonday()
		{
			return new string[] { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" };
		}

		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> list= base.HeadElements();

			list.Add(new OzHtmlHead_CSS("Calendar.css"));
			return list;
		}

		/// <summary>
		/// Adds up to two rows: an optional caption spanning all seven columns, showing
		/// HeaderLabelText when set and otherwise the month name passed in, then the weekday title
		/// row.
		/// </summary>
		void Header(string month)
		{
			if(DisplayHeaderLabel)
			{
				// header
				string labeltxt= month;

				if(!string.IsNullOrEmpty(HeaderLabelText))
					labeltxt= HeaderLabelText;

				OzGPC_Label labelmonth= new OzGPC_Label(labeltxt);
				OzGPC_TableRow rowmonth= new OzGPC_TableRow();

				rowmonth.AddTableData(labelmonth, 7);
				rowmonth.AddClass(_headerClass);

				AddRow(rowmonth);
			}

			// title
			OzGPC_TableRow title= new OzGPC_TableRow();

			foreach(object x in _dayOfWeek)
			{
				// Keeps the first two characters of each title; the Monday-first titles are
				// already two letters long.
				string label= x.ToString().Substring(0, 2);
				OzGPC gpc= title.AddTableData(label);

				gpc.CSS.Text.TextAlign= TextAlign.Center;
				gpc.CSSUpdate();
			}

			AddRow(title);
		}

		public string HeaderLabelText;

		public bool DontDisplayEmptyRows;

		public bool DisplayHeaderLabel= true;

		/// <summary>
		/// Lays out the month Monday-first. Cells are numbered from 0: the first firstday cells are
		/// blanks, then one cell per day, with a new row after every seventh cell. For a 31-day
		/// month starting on Wednesday, firstday is 2 and numberofday is 33. Cells 0 and 1 are
		/// blank, days fill cells 2 to 32, and the fifth row holds five cells.
		/// </summary>
		void displayMonth()
		{
			string header= time.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture);

			Header(header);

			// Recreated here; createDay appends to it, so it must exist before the first day cell
			// is built.
			Days= new List<OzGPC_CalendarDay>();

			AddClass(_monthClass);

			DateTime date= time;

			// Column of day 1 with Monday as 0.
			int firstday= firstMondayDayOfWeek((int)time.DayOfWeek);
			// Leading blanks plus days: the number of cells before padding.
			int numberofday= DateTime.DaysInMonth(time.Year, time.Month) + firstday;

			OzGPC_TableRow weekrow= new OzGPC_TableRow();

			AddRow(weekrow);

			int day_i= 0;

			for(int i= 0; i< numberofday; i++)
			{
				if(i< firstday)
				{
					if(weekrow.Count()== 7)
					{
						weekrow= new OzGPC_TableRow();

						AddRow(weekrow);
					}

					weekrow.Add(DayNull());
				}
				else
				{
					weekrow.Add(createDay(date));

					// Opens a row only when more cells follow, so a month ending in the last
					// column leaves no empty trailing row; 28 days starting Monday end at cell 27
					// with four rows.
					if((i+ 1)% 7== 0)
						if(i+ 1< numberofday)
						{
							weekrow= new OzGPC_TableRow();

							AddRow(weekrow);
						}

					date= date.AddDays(1);
				}

				// Counts every cell placed, so it equals numberofday after the loop.
				day_i++;
			}

			// With DontDisplayEmptyRows the table stops at the last day, giving four to six rows.
			if(DontDisplayEmptyRows)
				return;

			// Pads with blanks to 42 cells, six full weeks, so every month has the same height. In
			// the Wednesday example, cells 33 and 34 complete row five and cells 35 to 41 form row
			// six. When the last row is already full, the count check opens a fresh one.
			for(int i= day_i; i< 42; i++)
			{
				if(weekrow.Count()== 7)
				{
					weekrow= new OzGPC_TableRow();

					AddRow(weekrow);
				}

				weekrow.Add(DayNull());

				if((i+ 1)% 7== 0)
					if(i+ 1!= 42)
					{
						weekrow= new OzGPC_TableRow();

						AddRow(weekrow);
					}
			}
		}

		/// <summary>
		/// Converts DayOfWeek, where Sunday is 0, to a Monday-first index: Sunday 0 becomes 6,
		/// Monday 1 becomes 0, Wednesday 3 becomes 2.
		/// </summary>
		int firstMondayDayOfWeek(int dayOfWeek)
		{
			if(dayOfWeek== 0)
				return 6;

			return dayOfWeek- 1;
		}

		/// <summary>
		/// Sunday-first layout: firstday is the raw DayOfWeek value and every seventh cell opens a
		/// new row. Blanks then always pad to 42 cells, whatever DontDisplayEmptyRows says.
		/// </summary>
		void displayMonthSundayFirst()
		{
			Header(time.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture));

			Days= new List<OzGPC_CalendarDay>();

			AddClass(_monthClass);

			DateTime date= time;

			int firstday= (int)time.DayOfWeek;
			int numberofday= DateTime.DaysInMonth(time.Year, time.Month)+ firstday;

			OzGPC_TableRow weekrow= new OzGPC_TableRow();

			AddRow(weekrow);

			int day_i= 0;

			for(int i= 0; i< numberofday; i++)
			{
				if(i< firstday)
				{
					if(weekrow.Count()== 7)
					{
						weekrow= new OzGPC_TableRow();

						AddRow(weekrow);
					}

					weekrow.Add(DayNull());
				}
				else
				{
					weekrow.Add(createDay(date));

					if((i+ 1)% 7== 0)
					{
						weekrow= new OzGPC_TableRow();

						AddRow(weekrow);
					}

					date= date.AddDays(1);
				}

				day_i++;
			}

			for(int i= day_i; i< 42; i++)
			{
				if(weekrow.Count()== 7)
				{
					weekrow= new OzGPC_TableRow();

					AddRow(weekrow);
				}

				weekrow.Add(DayNull());

				if((i+ 1)% 7== 0)
					if(i+ 1!= 42)
					{
						weekrow= new OzGPC_TableRow();

						AddRow(weekrow);
					}
			}
		}

		/// <summary>
		/// Colours one cell from the stored record for datestr and does nothing unless both
		/// managers are set and a record exists. The background becomes the average colour of every
		/// day type whose Name appears in the record's DayType list.
		/// </summary>
		public void SetDayColor(string datestr, OzGPC_CalendarDay label)
		{
			if(DayManager == null)
				return;

			if(DayTypeManager == null)
				return;

			lock(_sync)
			{
				List<OzCalendarDay> id_query= DayManager.
					Select().
					Where(x => x.Day == datestr).
					Query();

				if(id_query.Count== 0)
					return;

				OzCalendarDay day= id_query[0];

				if(day == null)
					return;

				// A record with no day types has its colour cleared from the cell and is deleted
				// from DayManager, so rendering a month prunes such records.
				if(day.DayType== null || day.DayType.Count == 0)
				{
					label.CSS.Remove("background-color");
					label.CSSUpdate();
					DayManager.Remove(day);
					return;
				}

				List<OzCalendarDayType> items= DayTypeManager.
					Select().
					Query().
					FindAll(x => day.DayType.Exists(y => y.Equals(x.Name)));

				// A record whose type names match no stored type is deleted as well, and the cell
				// keeps its current background.
				if(items== null || items.Count == 0)
				{
					DayManager.Remove(day);
					return;
				}

				List<OzColor> colorlist= new List<OzColor>();

				foreach (OzCalendarDayType p in items)
					colorlist.Add(p.Color);

				label.CSS.Background.Color= OzColor.FormArgbAvg(colorlist.ToArray());

				label.CSSUpdate();
			}
		}

		public event EventHandler<OzEventArgs<OzAjaxUpdateArgs, OzCalendarDay>> OnDaySelected;

		/// <summary>
		/// Raises OnDaySelected with the day item as sender. An exception from a handler goes to
		/// the callback, which logs a warning through the item's log source.
		/// </summary>
		void CallOnDaySelected(OzAjaxUpdateArgs e, OzCalendarDay item)
		{
			OzEventArgs<OzAjaxUpdateArgs, OzCalendarDay> args= new OzEventArgs<OzAjaxUpdateArgs, OzCalendarDay>(e, item);

			OzEventArgsExtension.
				Raise(OnDaySelected, item, args,
				exception=> OzLogger.Log(item.M.LogSource, LogLevel.WARN, "Could not perform selected event." + exception.Message));
		}

		/// <summary>
		/// Builds the rows on the first render only, before the base table writes them out.
		/// </summary>
		public override void IndexB(OzHttpRequestParams r)
		{
			DisplayMonthIfNotDisplayed();
			base.IndexB(r);
		}

		/// <summary>
		/// Stops a second set of rows being appended when the control is rendered again.
		/// </summary>
		bool _displayed;

		/// <summary>
		/// Also called by OzGPC_MonthPlanner.SetValue so the rows exist, with its settings, before
		/// it marks days; later date changes do not rebuild the table.
		/// </summary>
		protected void DisplayMonthIfNotDisplayed()
		{
			if(_displayed)
				return;
			_displayed= true;
			displayMonth();
		}

		/// <summary>
		/// IsDisposed is checked before and after taking SYNC, so a concurrent second call returns
		/// early. Each day is unhooked from OnClick_Day and disposed before the base table.
		/// </summary>
		public override void Dispose()
		{
			if(IsDisposed)
				return;
			lock(SYNC)
			{
				if(IsDisposed)
					return;

				if(Days != null)
				{
					foreach(OzGPC_CalendarDay day in Days)
						if(day != null)
							disposeDay(day);

					Days.Clear();
					Days= null;
				}

				base.Dispose();
			}
		}

		void disposeDay(OzGPC_CalendarDay day)
		{
			day.OnSelected-= OnClick_Day;
			day.Dispose();
		}
	}

	/// <summary>
	/// Day cell acting as a checkbox. IsChecked shows as a blue 2px border and IsUnchangeable as a
	/// double border. Clicks toggle the state unless the day is locked.
	/// </summary>
	public class OzGPC_CalendarDayCheckBox: OzGPC_CalendarDay
	{
		public bool IsChecked;
		public bool IsUnchangeable;

		public OzGPC_CalendarDayCheckBox(DateTime date): this(date, false)
		{
		}
		/// <summary>
		/// Styles the cell at once; IsUnchangeable is still false here, so the border starts solid.
		/// </summary>
		public OzGPC_CalendarDayCheckBox(DateTime date, bool ischecked): base(date)
		{
			IsChecked= ischecked;
			update();
		}

		void update()
		{
			if(IsChecked)
				check();
			else
				uncheck();
		}

		public void check()
		{
			IsChecked= true;

			CSS.Border.Width= "2px";

			if(IsUnchangeable)
				CSS.Border.Style= OzBorderStyle.Double;
			else
				CSS.Border.Style= OzBorderStyle.Solid;
			CSS.Border.Color= OzColor.Blue;

			// Weekend cells get a light gray background in both states.
			if(DayDate.DayOfWeek== DayOfWeek.Saturday || DayDate.DayOfWeek== DayOfWeek.Sunday)
				CSS.Background.Color= OzColor.LightGray;

			CSSUpdate();
			Refresh();
		}

		public void uncheck()
		{
			IsChecked= false;

			CSS.Border.Width= "2px";

			// Unchecked locked days get a dark gray double border, unchecked unlocked ones a light
			// gray solid one.
			if(IsUnchangeable)
			{
				CSS.Border.Style= OzBorderStyle.Double;
				CSS.Border.Color= OzColor.DarkGray;
			}
			else
			{
				CSS.Border.Style= OzBorderStyle.Solid;
				CSS.Border.Color= OzColor.LightGray;
			}

			if(DayDate.DayOfWeek== DayOfWeek.Saturday || DayDate.DayOfWeek== DayOfWeek.Sunday)
				CSS.Background.Color= OzColor.LightGray;

			CSSUpdate();
			Refresh();
		}

		/// <summary>
		/// Ignores clicks on locked days; otherwise flips the state, redraws it and passes the
		/// click on through CallOnSelected.
		/// </summary>
		protected override void Day_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			if(IsUnchangeable)
				return;

			IsChecked = !IsChecked;
			update();
			CallOnSelected(e);
		}
		
	}

	/// <summary>
	/// Form input bound to a string[] plan. Element 0 is a month that DateTime.Parse accepts,
	/// element 1 the comma list of ticked day numbers and element 2 the comma list of locked ones.
	/// SetValue draws the month with checkbox cells from the plan. TryParse writes the ticked cells
	/// back into element 1.
	/// </summary>
	[OzA_SelectableInput(typeof(string[]))]
	[OzA_NiceTypeName("MonthPlanner")]
	public class OzGPC_MonthPlanner: OzGPC_CalendarMonth, IOzInputCollection, IName
	{
		string[] _monthPlan;

		public string Name { get; set; }

		public OzGPC_MonthPlanner()
		{
			setup();
		}

		/// <summary>
		/// Parses the month string twice, for year and month; an unparsable string throws. The plan
		/// starts with empty ticked and locked lists.
		/// </summary>
		public OzGPC_MonthPlanner(string month) : base(DateTime.Parse(month).Year, DateTime.Parse(month).Month)
		{
			// monthPlan[0] : year-month
			// monthPlan[1] : selected days : 01, 02, 03, 04, 05, 06 ...

			// monthPlan[2] : unchangeable days : 01, 02, 03

			_monthPlan= new string[] { month, "", "" };

			setup();
		}

		void setup()
		{
			CSS.Box.MarginBottom= "5px";

			CSSUpdate();
		}


		/// <summary>
		/// Order matters: the plan is defaulted, the date set, and only then DateGPCType replaced,
		/// because SetYearAndMonth resets it. DontDisplayEmptyRows trims the table to the month's
		/// own weeks. The month is then laid out once and each day restyled from the plan.
		/// </summary>
		public void SetValue(object item, OzPropertyTreeItem ex)
		{
			// A non-null value that is not a string array throws InvalidCastException.
			_monthPlan= (string[])item;

			createDefaultMonthPlan();

			DateTime date= DateTime.Parse(_monthPlan[0]);

			SetYearAndMonth(date.Year, date.Month);

			HeaderLabelText= date.ToString("yyyy. MMMM");
			DontDisplayEmptyRows= true;
			DateGPCType= typeof(OzGPC_CalendarDayCheckBox);

			DisplayMonthIfNotDisplayed();
			selectDays();
		}

		void createDefaultMonthPlan()
		{
			// The plan needs three slots: index 1 holds the ticked day numbers and index 2 the
			// locked ones, both as comma lists such as "1,2,15". A shorter or null value is
			// replaced with an empty plan for the current month.
			if(_monthPlan == null || _monthPlan.Length < 3)
				_monthPlan= new string[] { OzDateTime.Now.ToString("yyyy-MM"), "", "", "" };
		}

		/// <summary>
		/// Casts each cell to OzGPC_CalendarDayCheckBox, which matches cells built after SetValue
		/// switched DateGPCType.
		/// </summary>
		void selectDays()
		{
			foreach(OzGPC_CalendarDay day in Days)
			{
				OzGPC_CalendarDayCheckBox label= day as OzGPC_CalendarDayCheckBox;

				setupDay(label);
			}
		}

		/// <summary>
		/// IsUnchangeable is set before check or uncheck so the drawn border reflects the lock.
		/// Days are matched by their unpadded number, the 5th as "5".
		/// </summary>
		void setupDay(OzGPC_CalendarDayCheckBox day)
		{
			string str= day.DayDate.Day.ToString();

			if(isDaySelected(_monthPlan[2], str))
				day.IsUnchangeable= true;
			else
				day.IsUnchangeable= false;

			if(isDaySelected(_monthPlan[1], str))
				day.check();
			else
				day.uncheck();
		}

		/// <summary>
		/// Wraps both sides in commas so only whole entries match. For dayList "1,15", the text
		/// ",1,15," contains ",1," and ",15," but not ",5,". An empty list matches nothing.
		/// </summary>
		bool isDaySelected(string dayList, string day)
		{
			return ("," + dayList + ",").Contains("," + day + ",");
		}

		/// <summary>
		/// Refreshes element 1 from the cells and returns the same plan array, so elements 0 and 2
		/// pass through unchanged.
		/// </summary>
		public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
		{
			updateHostValues();

			to= _monthPlan;
			return true;
		}

		public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
		{
		}

		/// <summary>
		/// Collects the day numbers of ticked cells, sorts them and joins them without spaces:
		/// ticking the 15th and the 3rd gives "3,15", and ticking none gives an empty string.
		/// </summary>
		void updateHostValues()
		{
			List<int> selected= new List<int>();

			foreach(OzGPC_CalendarDay gpc in Days)
			{
				OzGPC_CalendarDayCheckBox day= gpc as OzGPC_CalendarDayCheckBox;

				if(day.IsChecked)
					selected.Add(day.DayDate.Day);
			}

			selected.Sort();

			List<string> res= new List<string>();

			foreach(int i in selected)
			{
				res.Add(i.ToString());
			}

			_monthPlan[1]= String.Join(",", res);
		}
	}

	/// <summary>
	/// Clickable row with a mark label beside a value label; a click flips IsChecked, redraws the
	/// mark and raises OnSelected.
	/// </summary>
	public class OzGPC_SelectItem: OzGPC_Container
	{
		public string Value;
		public OzGPC ValueGPC;
		public bool IsChecked;

		OzGPC _label;
		OzGPC_Label _checkLabel;

		public event EventHandler<OzAjaxUpdateArgs> OnSelected;

		protected void CallOnSelected(OzAjaxUpdateArgs args)
		{
			OzEventArgsExtension.
				Raise(OnSelected, this, args);
		}

		/// <summary>
		/// Text containing "&lt;" is rendered as raw HTML, anything else as a plain 22px label.
		/// </summary>
		OzGPC createLabelGPC(string label)
		{
			if(!label.Contains("<"))
				return createLabelGPC_ShortText(label);

			return createLabelGPC_Html(label);
		}

		OzGPC createLabelGPC_ShortText(string label)
		{
			OzGPC gpc= new OzGPC_Label(label);

			gpc.CSS.Text.FontWeight= OzFontWeight.Normal;
			gpc.CSS.Text.FontSize= "22px";

			gpc.CSS.Box.MarginTop= "3px";
			gpc.CSS.Box.MarginLeft= "4px";

			gpc.CSSUpdate();

			return gpc;
		}

		OzGPC createLabelGPC_Html(string label)
		{
			OzGPC gpc= new OzGPC_HtmlRaw(label);

			gpc.CSS.Box.MarginTop= "3px";
			gpc.CSS.Box.MarginLeft= "6px";

			gpc.CSSUpdate();

			return gpc;
		}

		public OzGPC_SelectItem(string label): this(label, false)
		{
		}

		public OzGPC_SelectItem(string label, bool ischecked)
		{
			Value= label;
			ValueGPC= createLabelGPC(label);

			IsChecked= ischecked;

			init();
		}

		/// <summary>
		/// Value stays null with this constructor, since only the string constructor sets it.
		/// </summary>
		public OzGPC_SelectItem(OzGPC label, bool ischecked)
		{
			ValueGPC= label;

			IsChecked= ischecked;

			init();
		}

		/// <summary>
		/// _label must be assigned before setup styles it, and createGPC must run before update
		/// because check and uncheck write to _checkLabel. The click script is set up before
		/// OnClick is hooked to Item_OnClick.
		/// </summary>
		void init()
		{
			_label= ValueGPC;

			setup();

			createGPC();
			update();

			JS.Script.InitScript(OzScriptType.OnClick, null);
			JS.OnClick+= Item_OnClick;
		}

		void setup()
		{
			// Clips an over-long value with an ellipsis inside the fixed 250px width.
			_label.CSS.Box.Overflow= BoxOverflow.Hidden;
			_label.CSS.Text.WhiteSpace= TextWhiteSpace.Nowrap;
			_label.CSS.Text.TextOverflow= TextOverflow.Ellipsis;
			_label.CSSUpdate();

			CSS.Box.Width= "250px";
			CSS.Box.MinHeight= "32px";
			CSS.Box.Padding= "3px";

			CSS.Background.Color= OzColor.LightGray;

			CSSUpdate();
		}

		protected virtual OzGPC createGPC()
		{
			_checkLabel= new OzGPC_Label();

			OzGPC_List l= new OzGPC_List();

			l.Orientation= OzListItemType.Horizontal;

			l.ItemDistance= "10px";

			l.Add(_checkLabel);
			l.Add(_label);

			Content= l;

			return Content;
		}

		protected void Item_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			IsChecked = !IsChecked;
			
			update();
			CallOnSelected(e);
		}

		void update()
		{
			if(IsChecked)
				check();
			else
				uncheck();
		}

		public void check()
		{
			IsChecked= true;
			_checkLabel.Text = "⦿";

			_checkLabel.CSS.Text.FontSize= "30px";
			_checkLabel.CSS.Box.MarginTop= "-4px";
			_checkLabel.CSS.Box.MarginLeft= "-1px";
			_checkLabel.CSS.Box.MarginRight= "-1px";
			_checkLabel.CSSUpdate();

			_checkLabel.Refresh();
			

			CSSUpdate();
			Refresh();
		}

		public void uncheck()
		{
			IsChecked= false;
			_checkLabel.Text= "◯";

			_checkLabel.CSS.Text.FontSize = "26px";
			_checkLabel.CSS.Box.MarginTop = "5px";

			_checkLabel.CSS.Box.MarginTop= "0px";
			_checkLabel.CSS.Box.MarginRight= "0px";
			_checkLabel.CSSUpdate();

			_checkLabel.Refresh();

			CSSUpdate();
			Refresh();
		}
	}

	/// <summary>
	/// Single-choice input over a string[] whose selected entry has a leading "*". SetValue strips
	/// the mark and builds one OzGPC_SelectItem per option. A click records the chosen option and
	/// unchecks the others. TryParse writes the array back with the mark on the current choice.
	/// </summary>
	[OzA_SelectableInput(typeof(string[]))]
	[OzA_NiceTypeName("RadioSelect")]
	public class OzGPC_RadioSelect : OzGPC_Container, IOzInputCollection, IName
	{
		string _choiceProviderFunc;
		string _selectedOption;

		string[] _options;

		public string Name { get; set; }

		public OzGPC_RadioSelect()
		{
			setup();
		}

		void setup()
		{
			CSS.Box.MarginBottom= "5px";

			CSSUpdate();
		}

		public OzGPC_RadioSelect(string choiceProviderFunc)
		{
			_choiceProviderFunc= choiceProviderFunc;
		}

		public void SetValue(object item, OzPropertyTreeItem ex)
		{
			if(item == null)
				item= new string[0];

			getChoices((string[])item);

			displaySelector(_selectedOption, _options);
		}

		/// <summary>
		/// Moves the mark into _selectedOption, and the last marked entry wins: {"A","*B","C"}
		/// gives options A, B, C with B selected.
		/// </summary>
		void getChoices(string[] selectedList)
		{
			_selectedOption= null;

			List<string> options = new List<string>(selectedList.Length);

			foreach(string selectionString in selectedList)
			{
				if(!selectionString.StartsWith("*", StringComparison.Ordinal))
					options.Add(selectionString);
				else
				{
					_selectedOption= selectionString.Substring(1);
					options.Add(_selectedOption);
				}
			}

			_options= options.ToArray();
		}

		/// <summary>
		/// Marks every option equal to the selection, so duplicate texts are all marked; with no
		/// selection the array comes back unmarked.
		/// </summary>
		public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
		{
			List<string> selection = new List<string>(_options.Length);

			foreach(string option in _options)
			{
				if(option == _selectedOption)
					selection.Add("*" + option);
				else
					selection.Add(option);
			}
			to= selection.ToArray();

			return true;
		}

		public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
		{
		}

		public override void IndexB(OzHttpRequestParams r)
		{
			base.IndexB(r);
		}

		void displaySelector(string selectedChoice, string[] options)
		{
			_selectedOption= selectedChoice;

			OzGPC_List list= new OzGPC_List();

			list.Orientation = OzListItemType.Vertical;
			list.ItemDistance= "5px";

			foreach(string choice in options)
			{
				bool selected= selectedChoice == choice;
				OzGPC_SelectItem label= new OzGPC_SelectItem(choice, selected);

				label.OnSelected+= Gpc_OnSelected;

				list.Add(label);
			}

			// Unhooks the old items before replacing Content so they stop updating this selector.
			disposeContent();
			Content= list;
			Content.Refresh();
		}

		/// <summary>
		/// The clicked item has already toggled its own mark in Item_OnClick; this only records its
		/// Value and unchecks the other items.
		/// </summary>
		void Gpc_OnSelected(object sender, OzAjaxUpdateArgs e)
		{
			OzGPC_SelectItem gpc= sender as OzGPC_SelectItem;

			_selectedOption= gpc.Value;

			foreach(OzGPC item in (Content as OzGPC_List).ItemsCopy)
			{
				OzGPC_SelectItem label= item as OzGPC_SelectItem;

				if(label.Value != _selectedOption)
					label.uncheck();
			}
		}

		/// <summary>
		/// Only detaches handlers; the cast expects Content to be the list built by
		/// displaySelector.
		/// </summary>
		void disposeContent()
		{
			if(Content == null)
				return;

			foreach(OzGPC item in (Content as OzGPC_List).ItemsCopy)
			{
				(item as OzGPC_SelectItem).OnSelected-= Gpc_OnSelected;
			}
		}
	}

	/// <summary>
	/// Stores a choice among month labels in MonthOptionProvider, with the selected label prefixed
	/// by "*". SelectedMonth reads and writes that mark, and the array is edited through
	/// OzGPC_RadioSelect.
	/// </summary>
	[OzA_NiceTypeName("Selected month")]
	[DataContract(Name= "OzSelectMonth", Namespace= "Ozeki")]
	public class OzSelectMonth : OzManagedItem
	{
		[DataMember]
		[OzA_List]
		public string SelectedMonth
		{
			get
			{
				string[] list= MonthOptionProvider;

				if(list == null)
					return null;

				// Returns the first marked entry without its "*", or null when none is marked.
				for(int i= 0; i < list.Length; i++)
				{
					if(list[i].StartsWith("*"))
						return list[i].Substring(1);
				}

				return null;
			}

			// Marks the entry equal to value and unmarks all others, editing the array in place.
			// For {"A","*B"}, setting "A" gives {"*A","B"}; a value not in the list leaves nothing
			// marked.
			set
			{
				string[] list= MonthOptionProvider;

				if(list == null)
					return;

				for(int i= 0; i < list.Length; i++)
				{
					if(list[i] == "*" + value)
						continue;

					if(list[i] == value)
						list[i]= "*" + value;
					else if(list[i].StartsWith("*"))
						list[i]= list[i].Substring(1);
				}
			}
		}

		[DataMember]
		[OzA_Form(nameof(MonthOptionProvider), Type= typeof(OzGPC_RadioSelect))]
		public string[] MonthOptionProvider { get; set; }

		/// <summary>
		/// Offers the current month and the next two, formatted in the current culture.
		/// </summary>
		public OzSelectMonth()
		{
			DateTime time= OzDateTime.Now;

			string thismonth = time.ToString("yyyy. MMMM");
			string nextmonth = time.AddMonths(1).ToString("yyyy. MMMMM");
			string thirdmonth = time.AddMonths(2).ToString("yyyy. MMMMM");

			MonthOptionProvider= new string[] { thismonth, nextmonth, thirdmonth };
		}

		/// <summary>
		/// A call with no arguments binds to the parameterless constructor, so this one runs only
		/// with an explicit count; a count of 1 or less gives just the current month.
		/// </summary>
		public OzSelectMonth(int numberOfMonths= 1)
		{
			List<string> list= new List<string>();
			DateTime time= OzDateTime.Now;

			string thismonth = time.ToString("yyyy. MMMM");
			
			list.Add(thismonth);

			for (int i= 1; i <= numberOfMonths- 1; i++)
			{
				string nextmonth= time.AddMonths(i).ToString("yyyy. MMMMM");
				list.Add(nextmonth);
			}

			MonthOptionProvider= list.ToArray();
		}
	}

	/// <summary>
	/// Same starred-entry scheme as OzSelectMonth over Options, plus two hidden form fields carried
	/// with it.
	/// </summary>
	[OzA_NiceTypeName("Selected option")]
	[DataContract(Name= "OzSelectOption", Namespace= "Ozeki")]
	public class OzSelectOption: OzManagedItem
	{
		[DataMember]
		[OzA_List]
		public string Selected
		{
			get
			{
				string[] list= Options;

				if(list == null)
					return null;

				for(int i= 0; i < list.Length; i++)
				{
					if(list[i].StartsWith("*"))
						return list[i].Substring(1);
				}

				return null;
			}

			// Like SelectedMonth's setter: the exact match gains the "*" and every other mark is
			// removed.
			set
			{
				string[] list= Options;

				if(list == null)
					return;

				for(int i= 0; i < list.Length; i++)
				{
					if(list[i] == "*" + value)
						continue;

					if(list[i] == value)
						list[i]= "*" + value;
					else if(list[i].StartsWith("*"))
						list[i]= list[i].Substring(1);
				}
			}
		}

		[DataMember]
		[OzA_Form(nameof(Options), Type= typeof(OzGPC_RadioSelect))]
		public string[] Options { get; set; }

		[DataMember]
		[OzA_Form("Session", Type= typeof(OzGPC_HiddenInput), Label= "_EMPTY_", Visibility= OzVisibility.Hidden)]
		public string Session { get; set; }

		[DataMember]
		[OzA_Form("Cookie1", Type= typeof(OzGPC_HiddenInput), Label= "_EMPTY_", Visibility= OzVisibility.Hidden)]
		public string Cookie1 { get; set; }

		public OzSelectOption()
        {
		}
	}
}
