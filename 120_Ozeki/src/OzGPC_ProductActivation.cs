/*
 * Builds a product activation panel out of several tables that are all created up front, each
 * toggled between shown and hidden through its CSS Display property. The constructor turns the
 * given license code into a LicenseInfo, then builds the serial table, the continue button, the
 * license information table and the four state tables (information, invalid, success, error).
 * DefaultLayout, ActivationSuccess and ActivationFailed each show one state table, hide the others
 * and then call RefreshStyle on them. ActivationSuccess also stores the activation code through
 * OzLicenseCodeManager and notifies OzFeatureLicensing. The continue button must exist before the
 * success table is built, because the success table's footer row holds it.
 */
using System.Linq;

namespace Ozeki
{
	public class OzGPC_ProductActivation : OzGPC_List
    {
        protected string PublicKey;
        /// <summary>
        /// Derived once from _licenseCode in the constructor; ActivationSuccess reads its
        /// SerialNumber and ActivationCode as they are at call time.
        /// </summary>
        protected OzLicenseInfo LicenseInfo;
        protected OzLicenseCode _licenseCode;

        /// <summary>
        /// Starts hidden and is revealed only by ActivationSuccess; the other layout methods leave
        /// its display untouched.
        /// </summary>
        protected OzGPC_LicenseInformation TableLicenseInformation;
        protected OzGPC_Table              TableInformation;
        protected OzGPC_Table              TableInvalid;
        protected OzGPC_Table              TableSuccess;
        protected OzGPC_Table              TableError;
        protected OzGPC_Table              TableSerial;
        protected OzGPC_Button             ButtonContinue;

        
        /// <summary>
        /// Checks IsDisposed before and again inside the lock, so two concurrent callers cannot
        /// both release the child controls.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Each child is disposed and then set to null, so a second pass through this block
                // skips it.
                if (ButtonContinue != null)
                {
                    ButtonContinue.Dispose();
                    ButtonContinue = null;
                }

                if (TableInformation != null)
                {
                    TableInformation.Dispose();
                    TableInformation = null;
                }

                if (TableLicenseInformation != null)
                {
                    TableLicenseInformation.Dispose();
                    TableLicenseInformation = null;
                }

                if (TableInvalid != null)
                {
                    TableInvalid.Dispose();
                    TableInvalid = null;
                }

                if (TableSuccess != null)
                {
                    TableSuccess.Dispose();
                    TableSuccess = null;
                }

                if (TableError != null)
                {
                    TableError.Dispose();
                    TableError = null;
                }

                if (TableSerial != null)
                {
                    TableSerial.Dispose();
                    TableSerial = null;
                }


				// The base list is disposed last, after every child control has been released.
				base.Dispose();
			}
        }

        /// <summary>
        /// Must run before CreateTableSuccess, which puts ButtonContinue into its footer row; the
        /// auto left and right margins center the button.
        /// </summary>
        private void createContinueButton(string link)
        {
            ButtonContinue                         = new OzGPC_Button_Url(link, "Continue");
            ButtonContinue.Class                   = "OzControlButton OzBlueControlButton";
            ButtonContinue.CSS.Box.MarginLeft      = "auto";
            ButtonContinue.CSS.Box.MarginRight     = "auto";
            ButtonContinue.CSS.Box.MarginTop       = "10px";
            ButtonContinue.CSSUpdate();
        }

        /// <summary>
        /// Shows the success table together with the refreshed license information, then saves
        /// LicenseInfo.ActivationCode under the matching serial number and notifies listeners that
        /// license codes changed.
        /// </summary>
        public virtual void ActivationSuccess()
        {
            // Refreshes the license details before the table is revealed, so the newly shown table
            // has current content.
            TableLicenseInformation.UpdateLicenseInformation(true);

            // Removing the Display property, rather than setting a value, falls back to the
            // element's default display and so makes the table visible again.
            TableSuccess.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
            TableLicenseInformation.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
            TableInformation.CSS.Box.Display      = BoxDisplay.None;
            TableInvalid    .CSS.Box.Display      = BoxDisplay.None;
            TableError      .CSS.Box.Display      = BoxDisplay.None;

            TableInformation        .RefreshStyle();
            TableSuccess            .RefreshStyle();
            TableInvalid            .RefreshStyle();
            TableError              .RefreshStyle();
            TableLicenseInformation .RefreshStyle();

            // Looks up the stored license code whose serial number equals the one being activated
            // and takes the first match.
            OzLicenseCode newItem = OzLicenseCodeManager.Instance.Select().Where(x => x.SerialNumber == LicenseInfo.SerialNumber).First();

            if (newItem == null)
            {
                newItem                 = new OzLicenseCode();
                newItem.SerialNumber    = LicenseInfo.SerialNumber;
                OzLicenseCodeManager.Instance.Add(newItem);

            }

            newItem.ActivationCode = LicenseInfo.ActivationCode;

            // The record is updated before CallOnLicenseCodesUpdated, so listeners see the new
            // activation code.
            OzLicenseCodeManager.Instance.UpdateItem(newItem);
            OzFeatureLicensing.Instance.CallOnLicenseCodesUpdated();

            OzLogger.Log(OzFeatureLicensing.Instance.LogSource, LogLevel.Debug, "Product activation successful.");

            // Runs last and is given the activated record.
            OzLicenseCodeManager.Instance.RemoveTrialLicenses(newItem);
        }

        /// <summary>
        /// Layout: row 0 holds the title and the logo, row 1 holds a list of the green message and
        /// the thank-you text, and the last row holds the continue button across both columns. The
        /// whole table starts hidden.
        /// </summary>
        private OzGPC_Table CreateTableSuccess()
        {
            OzGPC_Label     branding    = CreateTitle();
            OzGPC_Image     productLogo = CreateProductLogo();

            OzGPC_Table result       = new OzGPC_Table();
            result.CSS.Box.Display   = BoxDisplay.None;
            result.CSS.Box.Width     = "100%";
            result.CSSUpdate();

            result.AddItem(branding,    "auto", "auto");
            result.AddItem(productLogo, "64px", "64px");

            // Cell [0,1] is the logo; spanning two rows leaves row 1 with a single cell for the
            // messages.
            result[0, 1].Rowspan = 2; result[0, 1].CSSUpdate();

            result.AddRow();

            OzGPC_Label successMssg             = new OzGPC_Label("Your activation code has been accepted.");
            successMssg.CSS.Text.FontWeight     = OzFontWeight.Bold;
            successMssg.CSS.Color.Color         = OzColor.Green;
            successMssg.CSSUpdate();

			OzGPC_Label successDesc             = new OzGPC_Label("Thank you for purchasing a license. We hope you will<br />enjoy the benefits this product brings you.");
            successDesc.CSS.Text.TextAlign      = TextAlign.Center;
            successDesc.CSSUpdate();
            successDesc.CSSUpdate();

            OzGPC_List result11 = new OzGPC_List();
            result11.Add(successMssg);
            result11.Add(successDesc);

            result.AddItem(result11, "auto", "auto");
            result[1, 0].CSSUpdate();

            OzGPC_TableRow footerRow = new OzGPC_TableRow();
            footerRow.AddTableData(ButtonContinue, 1).Colspan = 2;
            result.AddRow(footerRow);

            return result;
        }

        /// <summary>
        /// Writes errorMessage into the second label of the list in TableInvalid cell [1,0], then
        /// shows only the invalid table. Calling it with the default empty string clears any
        /// earlier message.
        /// </summary>
        public virtual void ActivationFailed(string errorMessage = "")
        {
            // Relies on CreateTable_Result_InvalidSerialNumber having put the list in cell [1,0],
            // with the fixed heading at index 0 and the message label at index 1.
            OzGPC_List content = TableInvalid[1, 0].Element as OzGPC_List;

            if (content != null)
            {
                // The count and type checks keep a differently shaped list from throwing; in that
                // case the list is only refreshed.
                if (content.Count > 1 && content[1] is OzGPC_Label)
                    ((OzGPC_Label)content[1]).Text = errorMessage;

                content.Refresh();
            }
                

            // Unlike ActivationSuccess, this does not change the license information table's
            // display.
            TableInvalid    .CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
            TableInformation.CSS.Box.Display    = BoxDisplay.None;
            TableSuccess    .CSS.Box.Display    = BoxDisplay.None;           
            TableError      .CSS.Box.Display    = BoxDisplay.None;
            TableInformation.RefreshStyle();
            TableInvalid    .RefreshStyle();
            TableSuccess    .RefreshStyle();
            TableError      .RefreshStyle();

            OzLogger.Log(OzFeatureLicensing.Instance.LogSource, LogLevel.Debug, "Product activation failed.");
        }

        /// <summary>
        /// Same title-and-logo frame as the other result tables, with one bold red label in row 1.
        /// It starts hidden, and every layout method shown here keeps it hidden.
        /// </summary>
        private OzGPC_Table CreateTable_Result_NoInternetConnection()
        {
            OzGPC_Label     branding    = CreateTitle();
            OzGPC_Image     productLogo = CreateProductLogo();

            OzGPC_Table result = new OzGPC_Table();
            result.CSS.Box.Display      = BoxDisplay.None;
            result.CSS.Box.Width        = "100%";
            result.CSSUpdate();

            result.AddItem(branding,    "auto", "auto");
            result.AddItem(productLogo, "64px", "64px");

            result[0, 1].Rowspan = 2;
            result[0, 1].CSSUpdate();

            result.AddRow();

            OzGPC_Label result11 = result.AddItem_Label("Could not connect product activation server at <br /> http://activation.vendor.example", "auto", "auto");
            result11.CSS.Text.FontWeight = OzFontWeight.Bold;
            result11.CSS.Color.Color     = OzColor.Red;
            result11.CSSUpdate();

            result[1, 0].CSSUpdate();

            return result;
        }

        private OzGPC_Table CreateTable_Result_InvalidSerialNumber()
        {
            OzGPC_Label     branding    = CreateTitle();
            OzGPC_Image     productLogo = CreateProductLogo();

            OzGPC_Table result          = new OzGPC_Table();
            result.CSS.Box.Display      = BoxDisplay.None;
            result.CSS.Box.Width        = "100%";
            result.CSSUpdate();

            result.AddItem(branding,    "auto", "auto");
            result.AddItem(productLogo, "64px", "64px");

            result[0, 1].Rowspan = 2;
            result[0, 1].CSSUpdate();

            result.AddRow();

            OzGPC_Label invalid          = new OzGPC_Label("The serial number is invalid!<br />");
            invalid.CSS.Text.FontWeight  = OzFontWeight.Bold;
            invalid.CSS.Color.Color      = OzColor.Red;
            invalid.CSSUpdate();

            // Empty placeholder at list index 1 that ActivationFailed later fills with the error
            // text.
            OzGPC_Label errorMessage = new OzGPC_Label("");

            OzGPC_List result11 = new OzGPC_List();
            result11.Add(invalid);
            result11.Add(errorMessage);

            result.AddItem(result11, "auto", "auto");
            return result;
        }

        private OzGPC_Label CreateTitle()
        {
            OzGPC_Label result = new OzGPC_Label("PRODUCT ACTIVATION RESULT");
            result.CSS.Text.FontWeight = OzFontWeight.Bold;
            result.CSSUpdate();

            return result;
        }

        private OzGPC_Table CreateInformationTable()
        {
            // item2 contains HTML markup, which the label is given as-is.
            string title    = "Please enter your license code";
            string item1    = "Thank you for purchasing a software license!";
            string item2    = "Before using your license you need to go through a quick activation procedure. To start, please enter your license code and click on the Activate button. If you don't have a license code, you may obtain one from <a href='https://licenses.vendor.example' target=_blank>https://licenses.vendor.example</a>";

            return CreateInformationTableHeader(title, item1, item2);
        }
        
		/// <summary>
		/// Layout: row 0 is the title across two columns; row 1 is a list with one label for each
		/// description string (empty when none are passed) next to the padded 64px logo; a trailing
		/// empty row closes the table.
		/// </summary>
		public static OzGPC_Table CreateInformationTableHeader(string titleText, params string[] description)
        {
            OzGPC_Table result      = new OzGPC_Table();
            result.CSS.Box.Width    = "100%";
            result.CSSUpdate();

            OzGPC_SectionTitle title = result.AddItem_Title(titleText, "auto", "auto");
            title.CSS.Text.FontFamily = "sans-serif";
            title.CSSUpdate();

            result[0, 0].Colspan    = 2;
            result.AddRow();

            OzGPC_List result10         = new OzGPC_List();
            // Zero spacing stacks the description labels tightly, and the 335px maximum width
            // keeps the text column narrow beside the logo.
            result10.ItemDistance       = "0";
            result10.CSS.Box.MaxWidth   = "335px";
            result10.CSSUpdate();

            foreach (string item in description)
            {
                OzGPC_Label result101   = result10.Add_Label(item, "auto", "auto");
            }

            result.AddItem(result10, "auto", "auto");

            OzGPC_Image image = CreateProductLogo();
            result.AddItem(image, "64px", "64px");
            result[1, 1].CSS.Box.PaddingLeft    = "15px";
            result[1, 1].CSSUpdate();

            result.AddRow();

            return result;
        }

        /// <summary>
        /// Returns a fresh image on each call, so every table gets its own logo instance.
        /// </summary>
        private static OzGPC_Image CreateProductLogo()
        {
            OzGPC_Image image           = new OzGPC_Image(Labeling.OzekiLogo);
            image.CSS.Box.Width         = "64px";
            image.CSS.Box.Height        = "64px";
            image.CSSUpdate();

            return image;
        }

        /// <summary>
        /// A null licenseCode is replaced with a new empty OzLicenseCode, so LicenseInfo and the
        /// license information table always get an instance.
        /// </summary>
        public OzGPC_ProductActivation(string publicKey, string link, OzLicenseCode licenseCode)
        {
            PublicKey     = publicKey;
            _licenseCode  = licenseCode;

            if (_licenseCode == null)
            {
                _licenseCode = new OzLicenseCode();
            }

            LicenseInfo   = _licenseCode.ToLicenseInfo();

            createTableSerial();
            // Ordered before CreateTableSuccess below, which needs ButtonContinue to already
            // exist.
            createContinueButton(link);
            createTableLicenseInformation();

            TableInformation = CreateInformationTable();
            TableInvalid     = CreateTable_Result_InvalidSerialNumber();
            TableSuccess     = CreateTableSuccess();
            TableError       = CreateTable_Result_NoInternetConnection();
        }

        private void createTableLicenseInformation()
        {
            // Built from the same license code object that LicenseInfo was derived from, and
            // hidden until ActivationSuccess.
            TableLicenseInformation = new OzGPC_LicenseInformation(_licenseCode);
            TableLicenseInformation.CSS.Box.PaddingTop = "20px";
            TableLicenseInformation.CSS.Box.Display = BoxDisplay.None;
            TableLicenseInformation.CSSUpdate();
        }

        private void createTableSerial()
        {
            // Created with only spacing and width; no rows are added to it here.
            TableSerial = new OzGPC_Table();
            TableSerial.CSS.Box.MarginTop   = "10px";
            TableSerial.CSS.Box.Width       = "100%";
            TableSerial.CSSUpdate();
        }

        protected void LogActivationRequest(string serial)
        {
            // The serial number is logged only in the form returned by
            // ConvertSerialNumberToProtected, never as passed in.
            OzLogger.Log(OzFeatureLicensing.Instance.LogSource, LogLevel.Debug, "Manual product activation request from GUI using serial number " + OzLicenseCode.ConvertSerialNumberToProtected(serial));
        }

        /// <summary>
        /// Shows the information table and hides the three result tables, leaving the license
        /// information table's visibility as it was.
        /// </summary>
        public virtual void DefaultLayout()
        {
            TableInformation        .CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
            TableSuccess            .CSS.Box.Display        = BoxDisplay.None;
            TableInvalid            .CSS.Box.Display        = BoxDisplay.None;
            TableError              .CSS.Box.Display        = BoxDisplay.None;
            TableInformation        .RefreshStyle();
            TableSuccess            .RefreshStyle();
            TableInvalid            .RefreshStyle();
            TableError              .RefreshStyle();
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // Resets to the information view on every IndexB call before the base list renders, so
            // an earlier success or failure view is not kept.
            DefaultLayout();

            base.IndexB(r);
        }
    }
}
