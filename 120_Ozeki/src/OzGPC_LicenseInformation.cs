using System.Globalization;

namespace Ozeki
{
    /// <summary>
    /// A table of the details of a licence code: serial number, product, state and validity.
    /// </summary>
    public class OzGPC_LicenseInformation : OzGPC_Table
    {
        private readonly OzLicenseCode _licenseCode;

        public OzGPC_LicenseInformation(OzLicenseCode licenseCode)
        {
            _licenseCode = licenseCode;
            AddClass("LicenseInformation");
            UpdateLicenseInformation(false);
        }

        /// <summary>
        /// Fills the table again from the licence code; refresh also sends it to the browsers.
        /// </summary>
        public void UpdateLicenseInformation(bool refresh)
        {
            RemoveRange(0, GetRowsCount());
            if (_licenseCode != null)
            {
                addRow("Serial number", _licenseCode.SerialNumber);
                addRow("Product", _licenseCode.ProductCode);
                addRow("State", _licenseCode.State.ToString());
                addRow("Valid until", _licenseCode.ValidUntil.HasValue
                    ? _licenseCode.ValidUntil.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    : "Unlimited");
                if (_licenseCode.IsTrial)
                    addRow("Type", "Trial");
            }
            if (refresh)
                Refresh();
        }

        private void addRow(string name, string value)
        {
            var row = new OzGPC_TableRow();
            row.AddTableData(new OzGPC_TableData(new OzGPC_Label(name)));
            row.AddTableData(new OzGPC_TableData(new OzGPC_Label(value ?? "")));
            AddRow(row);
        }
    }
}
