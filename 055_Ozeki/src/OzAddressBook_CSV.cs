/*
 * Declares the CSV flavour of an attachment-based address book. It is a serialisable form entity
 * whose Upload field accepts only files ending in the Extension constant. It hands its base class
 * a template link, that extension and an online page number through overrides. The class
 * attributes tie it to OzGPC_AddressBook_CSV_Help as its help view and set the form header, icon
 * and listing text. GetHelpGPC builds a separate, shorter step-by-step panel from labels and
 * screenshots.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Help(typeof(OzGPC_AddressBook_CSV_Help)),
    OzA_NiceTypeName("CSV addressbook", ShortName = "CSV"),
    OzA_Icon(@"OzAddressBook_CSV.svg", Mini16x16 = @"OzAddressBook_ExcelMini.svg"),
    DataContract(Name = "OzAddressBook_CSV", Namespace = "Ozeki"),
    OzA_FormHeader(DescriptionLabel = "You may import an address book created by Microsoft Excel. Please fill the first row with keywords you would like to define the users' details, then fill the columns associated with the first row, then save the file in csv format and upload it using this form."),
    OzA_Description("Import your address book from a CSV file. Save your table in CSV format to create the uploadable file.")]
    public class OzAddressBook_CSV : OzAddressBookWithAttachment
    {
        /// <summary>
        /// Shared by the uploader's init parameters, the extension validator and GetExtension, so
        /// changing it here changes all three together. It must be const because attribute
        /// arguments need a compile-time constant.
        /// </summary>
        private const String Extension = ".csv";

        /// <summary>
        /// Persisted with the data contract and shown on the File upload tab. The validator rejects
        /// any value whose extension differs from Extension.
        /// </summary>
        [DataMember,
        OzA_Form("Upload", Label = "", Type = typeof(OzGPC_UploaderWithExtension), InitParameters = new object[] { Extension }, Order = 1000, GroupBox = "CSV file upload", TabPage = "File upload"),
        OzA_Validator(typeof(OzValidator_Extension), Parameters = new object[] { Extension })]
        public override string Upload { get; set; }

        /// <summary>
        /// Returns an HTML anchor fragment, starting with a space, that points at the template file
        /// by a relative path.
        /// </summary>
        protected override string GetHelpLink()
        {
            return " <a href=CSV/template.csv>template.csv</a>";
        }

        protected override string GetExtension()
        {
            return Extension;
        }

        /// <summary>
        /// Starts Upload as an empty string, so a new instance holds no null there until something
        /// assigns it.
        /// </summary>
        public OzAddressBook_CSV()
        {
            Upload = string.Empty;
        }

        /// <summary>
        /// The same number appears as the page parameter in the online-help label that GetHelpGPC
        /// builds.
        /// </summary>
        protected override int GetOnlinePageNumber()
        {
            return 1510;
        }

        /// <summary>
        /// Builds a vertical list: a bold title, an online-help label and a template download
        /// label, then four heading and screenshot pairs. Each batch of CSS edits is followed by
        /// CSSUpdate. The order of the Add calls below is the display order.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            var containerCommon = new OzGPC_List();
            var labelFeatureTitle = new OzGPC_Label("Importing an address book in CSV file format");
            labelFeatureTitle.CSS.Text.FontWeight = OzFontWeight.Bold;
            labelFeatureTitle.CSSUpdate();

            var labelTutorial = new OzGPC_Label("For detailed information on how to use this addressbook type, please visit the following link: <a href='http://www.ozeki.example/index.php?owpn=1510' target=_blank >Online help</a>");

            var labelDownloadTemplate = new OzGPC_Label("Please download <a href=CSV/template.csv>template.csv</a> to start this tutorial.");

            var labelStep1 = new OzGPC_Label("<b>STEP 1: Open 'template.csv'</b>");
            labelStep1.CSS.Text.FontSize = "16px";
            labelStep1.CSSUpdate();
            var imgStep1 = new OzGPC_Image(OzAddressbook_Tutorial_Pictures.Excel_Unsaved);
            imgStep1.CSS.Box.MaxWidth = "100%";
            imgStep1.CSS.Border.Border = "1px solid #cecece";
            imgStep1.CSSUpdate();

            var labelStep2 = new OzGPC_Label("<b>STEP 2: Add or delete rows</b>");
            labelStep2.CSS.Text.FontSize = "16px";
            labelStep2.CSSUpdate();
            var imgStep2 = new OzGPC_Image(OzAddressbook_Tutorial_Pictures.Excel_Modified);
            imgStep2.CSS.Box.MaxWidth = "100%";
            imgStep2.CSS.Border.Border = "1px solid #cecece";
            imgStep2.CSSUpdate();

            var labelStep3 = new OzGPC_Label("<b>STEP 3: Save file</b>");
            labelStep3.CSS.Text.FontSize = "16px";
            labelStep3.CSSUpdate();
            var imgStep3 = new OzGPC_Image(OzAddressbook_Tutorial_Pictures.Excel_Save);
            imgStep3.CSS.Box.MaxWidth = "100%";
            imgStep3.CSS.Border.Border = "1px solid #cecece";
            imgStep3.CSSUpdate();

            var labelStep4 = new OzGPC_Label("<b>STEP 4: Upload the CSV address book</b>");
            labelStep4.CSS.Text.FontSize = "16px";
            labelStep4.CSSUpdate();
            var imgStep4 = new OzGPC_Image(OzAddressbook_Tutorial_Pictures.Excel_UploadCSV_file);
            // This last screenshot sets no max width but gets a bottom margin, spacing the panel
            // from whatever comes after it.
            imgStep4.CSS.Border.Border = "1px solid #cecece";
            imgStep4.CSS.Box.MarginBottom = "12px";
            imgStep4.CSSUpdate();

            containerCommon.Add(labelFeatureTitle);
            containerCommon.Add(labelTutorial);
            containerCommon.Add(labelDownloadTemplate);
            containerCommon.Add(labelStep1);
            containerCommon.Add(imgStep1);
            containerCommon.Add(labelStep2);
            containerCommon.Add(imgStep2);
            containerCommon.Add(labelStep3);
            containerCommon.Add(imgStep3);
            containerCommon.Add(labelStep4);
            containerCommon.Add(imgStep4);

            return containerCommon;
        }

    }
}
