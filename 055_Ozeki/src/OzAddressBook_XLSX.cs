/*
 * Defines the importable spreadsheet address book, whose first row holds the detail keywords and
 * whose columns hold the values. One Extension constant drives the uploader, the extension
 * validator and GetExtension. The OzA_Help attribute names OzGPC_AddressBook_XLSX_Help, while
 * GetHelpGPC builds a separate, shorter step-by-step tab.
 */
using Ozeki.Ext.Business;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The serialization contract name is OzAddressBook_Excel, not the class name;
    /// DataContractSerializer matches stored data by this name, so renaming the class leaves the
    /// stored form alone, while changing this Name does not.
    /// </summary>
    [OzA_Help(typeof(OzGPC_AddressBook_XLSX_Help))]
    [OzA_NiceTypeName("XLSX address book", ShortName = "XLSX")]
    [OzA_Icon("OzAddressBook_XLSX.svg", Mini16x16 = "OzAddressBook_XLSXMini.svg")]
    [DataContract(Name = "OzAddressBook_Excel", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "You may import an address book created by Microsoft Excel. Please fill the first row with keywords you would like to define the users' details, then fill the columns associated with the first row.")]
    [OzA_Description("Import your address book from an XLSX file. Select your file from your machine.")]
    public class OzAddressBook_XLSX : OzAddressBookWithAttachment
    {
        private const string Extension = ".xlsx";

        [OzA_Form("Upload", Label = "", Type = typeof(OzGPC_UploaderWithExtension), InitParameters = new object[] { Extension }, Order = 1000, GroupBox = "XLSX file upload", TabPage = "File upload")]
        [DataMember()]
        [OzA_Validator(typeof(OzValidator_Extension), Parameters = new object[] { Extension })]
        public override string Upload { get; set; }

        /// <summary>
        /// Returns anchor markup that points by relative path at the sample spreadsheet, the same
        /// file that the help tab's download line links to.
        /// </summary>
        protected override string GetHelpLink()
        {
            return " <a href=XLSX/template.xlsx>template.xlsx</a>";
        }

        protected override string GetExtension()
        {
            return Extension;
        }

        /// <summary>
        /// Initialize OzAddressBook_XLSX object
        /// </summary>
        public OzAddressBook_XLSX()
        {
            // Empty rather than null until a file is uploaded.
            this.Upload = string.Empty;
        }

        protected override int GetOnlinePageNumber()
        {
            // Matches the page number in the online-help label built below.
            return 1509;
        }

        public override OzGPC GetHelpGPC()
        {
            // Headings here are made bold by tags inside the label text rather than by FontWeight;
            // only the font size goes through CSS, followed by CSSUpdate.
            OzGPC_List list = new OzGPC_List();

            OzGPC_Label label_0 = new OzGPC_Label("<b>Importing an address book in XLSX file format</b>");
            OzGPC_Label label_50 = new OzGPC_Label("For detailed information on how to use this addressbook type, please visit the following link: <a href='http://www.help.example/index.php?owpn=1509' target=_blank >Online help</a>");

            OzGPC_Label label_1 = new OzGPC_Label("Please download <a href=XLSX/template.xlsx>template.xlsx</a> to start this tutorial.");
            OzGPC_Label label_2 = new OzGPC_Label("<b>STEP 1: Open 'template.xlsx'</b>");
            label_2.CSS.Text.FontSize = "16px";
            label_2.CSSUpdate();
            OzGPC_Image image_1 = new OzGPC_Image("UnsavedExcelDocument.png");

            OzGPC_Label label_3 = new OzGPC_Label("<b>STEP 2: Add or delete rows</b>");
            label_3.CSS.Text.FontSize = "16px";
            label_3.CSSUpdate();
            OzGPC_Image image_2 = new OzGPC_Image("ModifiedExcelDocument.png");

            OzGPC_Label label_4 = new OzGPC_Label("<b>STEP 3: Save file</b>");
            label_4.CSS.Text.FontSize = "16px";
            label_4.CSSUpdate();
            OzGPC_Image image_4 = new OzGPC_Image("SavingExcelDocument.png");

            OzGPC_Label label_5 = new OzGPC_Label("<b>STEP 4: Upload the XLSX address book</b>");
            label_5.CSS.Text.FontSize = "16px";
            label_5.CSSUpdate();

            OzGPC_Image image_5 = new OzGPC_Image("UploadXLSX.png");

            // Every screenshot gets a border and only the last gets a bottom margin; no max-width
            // cap is set on these images.
            image_1.CSS.Border.Border = "1px solid #cecece";
            image_1.CSSUpdate();
            image_2.CSS.Border.Border = "1px solid #cecece";
            image_2.CSSUpdate();
            image_4.CSS.Border.Border = "1px solid #cecece";
            image_4.CSSUpdate();
            image_5.CSS.Border.Border = "1px solid #cecece";
            image_5.CSS.Box.MarginBottom = "12px";
            image_5.CSSUpdate();

            // The Add order is the display order: title, online-help line, template download line,
            // then four step headings, each followed by its screenshot.
            list.Add(label_0);
            list.Add(label_50);
            list.Add(label_1);
            list.Add(label_2);
            list.Add(image_1);
            list.Add(label_3);
            list.Add(image_2);
            list.Add(label_4);
            list.Add(image_4);
            list.Add(label_5);
            list.Add(image_5);

            return list;
        }
    }//OzAddressBook_XLSX
}//Ozeki
