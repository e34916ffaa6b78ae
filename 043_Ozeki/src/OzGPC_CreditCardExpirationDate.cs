/*
 * A credit card expiration date input built from two combo boxes kept on the model: a month combo
 * (01 to 12) and a year combo (the current year plus the next 20). The constructor fills both
 * combos. SetValue moves a DateTime into their selections on both the server and the client side.
 * TryParse reads the selections back as the last second of the chosen month. Dispose releases both
 * combos under the SYNC lock.
 */
using System;
using System.Linq;
using Ozeki.Ext.Tasks;

namespace Ozeki
{
    [OzA_NiceTypeName("Expiration date")]
    [OzA_SelectableInput(typeof(DateTime))]
    [OzA_Model(typeof(OzGPC_CreditCardExpirationDate_Model), "ExpirationDateField")]
    public class OzGPC_CreditCardExpirationDate : OzGPC_Input<DateTime>
    {
        /// <summary>
        /// Twenty-one years means the current year through the current year plus 20, which matches
        /// the index &gt; 20 bound in setComboYear.
        /// </summary>
        private const int DISPLAYED_YEAR_COUNT  = 21;
        public new OzGPC_CreditCardExpirationDate_Model Model { get { return base.Model as OzGPC_CreditCardExpirationDate_Model; } }
        public OzGPC_CreditCardExpirationDate() : base() 
        {
            // Both combos must exist on the model before Name, SetValue or TryParse use them.
            initExpirationMonthCombo();
            initExpirationYearCombo();
        }

		private void initExpirationMonthCombo()
		{
            Model.ExpirationMonthCombo = new OzGPC_ComboBox<String>("creditCardExpMonth", null, getMonths());
            Model.ExpirationMonthCombo.CSS.Box.Width = "55px";
            Model.ExpirationMonthCombo.CSS.Box.MinWidth = "55px";
            Model.ExpirationMonthCombo.CSS.Box.Padding = "3px";
            Model.ExpirationMonthCombo.CSS.Text.FontSize = "18px";
            Model.ExpirationMonthCombo.CSS.Box.MarginRight = "2px";
            Model.ExpirationMonthCombo.CSSUpdate();
        }
		private void initExpirationYearCombo()
		{
            Model.ExpirationYearCombo = new OzGPC_ComboBox<int>("creditCardExpYear", null, getYears());
            Model.ExpirationYearCombo.CSS.Box.Width = "80px";
            Model.ExpirationYearCombo.CSS.Box.MinWidth = "80px";
            Model.ExpirationYearCombo.CSS.Box.Padding = "3px";
            Model.ExpirationYearCombo.CSS.Text.FontSize = "18px";
            Model.ExpirationYearCombo.CSSUpdate();
        }
        private string[] getMonths() 
        {
            string[] monthItems = new string[12];
            for (int i = 0; i < 12; i++)
            {
                // Two-digit text, so index 0 shows "01" and index 11 shows "12".
                monthItems[i] = (i + 1).ToString("00");
            }
            return monthItems;
        }
        private int[] getYears()
        {
            int[] yearItems = new int[DISPLAYED_YEAR_COUNT];
            int currentYear = OzDateTime.Now.Year;
            for (int i = 0; i < DISPLAYED_YEAR_COUNT; i++)
            {
                yearItems[i] = currentYear + i;
            }
            return yearItems;
        }

        public override void Dispose()
        {
            // The flag is checked once without the lock for a cheap exit, then again inside it so
            // that concurrent calls dispose the combos only once.
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (Model.ExpirationMonthCombo != null)
                {
                    Model.ExpirationMonthCombo.Dispose();
                    Model.ExpirationMonthCombo = null;
                }
                if (Model.ExpirationYearCombo != null)
                {
                    Model.ExpirationYearCombo.Dispose();
                    Model.ExpirationYearCombo = null;
                }
                base.Dispose();
            }
        }
        public override string Name
        {
            get
            {
                // Name is carried by the month combo; after Dispose it reads as empty and writes
                // to it are ignored.
                if (Model.ExpirationMonthCombo == null)
                {
                    return "";
                }
                return Model.ExpirationMonthCombo.Name;
            }
            set
            {
                if (Model.ExpirationMonthCombo == null)
                {
                    return;
                }
                Model.ExpirationMonthCombo.Name = value;
            }
        }

		public override void SetValue(object value)
		{
			DateTime expirationDate;
			if (value is DateTime)
			{
				expirationDate = (DateTime)value;
			}
			else
			{
				// Values that are not a DateTime are ignored and the current selections stay.
				return; 
			}

			// MinValue counts as no date and leaves both combos unchanged.
			if (expirationDate == DateTime.MinValue)
			{
				return;
			}
			setComboMonth(expirationDate);
			setComboYear(expirationDate);
		}
		private void setComboMonth(DateTime dateTime)
		{
			if (Model.ExpirationMonthCombo == null)
			{
				return;
			}
			// Example: March gives index 2, which is the third item, "03".
			int selectedItem = (dateTime.Month - 1);
			Model.ExpirationMonthCombo.SelectedIndex = selectedItem;
			Model.ExpirationMonthCombo.SetSelectedOptionOnClientSide(selectedItem);
		}
		private void setComboYear(DateTime dateTime)
		{
			if (Model.ExpirationYearCombo == null)
			{
				return;
			}
			int year = dateTime.Year;
			// Example: if the current year is Y, year Y+3 gives index 3. A year before Y or after
			// Y+20 is appended as a new option, which lands at index 21, right after the 21
			// built-in years.
			int index = year - OzDateTime.Now.Year;
			if (index < 0 || index > 20)
			{
                addYearOption(year);
                index = DISPLAYED_YEAR_COUNT;
            }
            Model.ExpirationYearCombo.SelectedIndex = index;
			Model.ExpirationYearCombo.SetSelectedOptionOnClientSide(index);
        }
        private void addYearOption(int year)
        {
            Model.ExpirationYearCombo.AddOption(year.ToString()).Object = year;
        }

        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
		{
			try
			{
				// The result comes only from the combos' server-side selections, not from request
				// or from. Any exception, such as combos already disposed, is reported as failure
				// with null.
				to = getExpirationDate();
				return true;
			}
			catch (Exception)
			{
				to = null;
				return false;
			}
		}
		private DateTime getExpirationDate()
		{
			// The month comes from the selected index; the year comes from the selected item's int
			// value.
			int month = Model.ExpirationMonthCombo.SelectedIndex + 1;
			int year = Model.ExpirationYearCombo.Value;
			DateTime dateTime = new DateTime(year, month, 1);
			return convertToExpirationDate(dateTime);
		}
		private DateTime convertToExpirationDate(DateTime dateTime)
		{
			// Example: a leap-year February gives day 29, so the result is the 29th at 23:59:59.
			int lastDay = DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
			return new DateTime(dateTime.Year, dateTime.Month, lastDay, 23, 59, 59);
		}

	}
}
