/*
 * Defines the importable plain-text address book, in which each line of the uploaded file is one
 * contact detail. The single Extension constant feeds the uploader control, the extension
 * validator and GetExtension, so all three agree on the accepted file type. The protected
 * overrides give the base class the extension, the template link markup and the online page
 * number. GetHelpGPC builds the step-by-step help tab shown to users.
 */
using Ozeki.Ext.Business;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("TXT address book", ShortName = "TXT")]
    [OzA_Icon("OzAddressBook_TXT.svg", Mini16x16 = "OzAddressBook_TXTMini.svg")]
    [DataContract(Name = "OzAddressBook_TXT", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "You may import address book from Txt files. In the txt file one line is one Contact Detail. The contact details saved as what you select from details combobox.")]
    [OzA_Description("Import your address book from a txt file. Choose the address book name and upload the file.")]
    public class OzAddressBook_TXT : OzAddressBookWithAttachment
    {
        /// <summary>
        /// Changing this one value changes the uploader filter, the validator and GetExtension
        /// together.
        /// </summary>
        private const string Extension = ".txt";

        protected override string GetHelpLink()
        {
            // Returns HTML markup rather than a plain path: an anchor that points at the sample
            // template by relative path.
            return " <a href=TXT/template.txt>template.txt</a>";
        }

        /// <summary>
        /// The uploaded file reference is serialized as a data member and checked by the extension
        /// validator against the same constant that is given to the uploader.
        /// </summary>
        [OzA_Form("Upload", Label = "", Type = typeof(OzGPC_UploaderWithExtension), InitParameters = new object[] { Extension }, Order = 1000, GroupBox = "TXT file upload", TabPage = "File upload")]
        [DataMember()]
        [OzA_Validator(typeof(OzValidator_Extension), Parameters = new object[] { Extension })]
        public override string Upload { get; set; }

        protected override string GetExtension()
        {
            return Extension;
        }
        
        /// <summary>
        /// Initialize OzAddressBook_TXT object
        /// </summary>
        public OzAddressBook_TXT()
        {
            // Starts as an empty string rather than null until a file is uploaded.
            this.Upload = string.Empty;
        }

        protected override int GetOnlinePageNumber()
        {
            // The same number appears in the online-help label built in GetHelpGPC.
            return 2912;
        }

        public override OzGPC GetHelpGPC()
        {
            // Assembles the help tab: a bold title, an online-help line, two introductory labels,
            // then three step headings, each followed by a bordered screenshot, in the order of
            // the Add calls at the end.
            OzGPC_List list = new OzGPC_List();

            OzGPC_Label label_0 = new OzGPC_Label("Importing an address book in TXT file format");
            label_0.CSS.Text.FontWeight = OzFontWeight.Bold;
            label_0.CSSUpdate();
            OzGPC_Label label_50 = new OzGPC_Label("For detailed information on how to use this addressbook type, please visit the following link: <a href='http://www.help.example/index.php?owpn=2912' target=_blank >Online help</a>");

            OzGPC_Label label_1 = new OzGPC_Label("From txt you can import one contact information per contact and every row represents a different contact.");
            // The product name is read from Labeling at run time rather than written into the
            // text.
            OzGPC_Label label_2 = new OzGPC_Label("The following steps demonstrate the whole process from writing a text file until uploading it to Ozeki " + Labeling.ProductName + ".");

            OzGPC_Label label_3 = new OzGPC_Label("STEP 1: Write a txt file");
            label_3.CSS.Text.FontSize = "16px";
            label_3.CSS.Text.FontWeight = OzFontWeight.Bold;
            label_3.CSSUpdate();
            OzGPC_Image image_1 = new OzGPC_Image("txtHelp_create_file.png");

            OzGPC_Label label_4 = new OzGPC_Label("STEP 2: Save file");
            label_4.CSS.Text.FontSize = "16px";
            label_4.CSS.Text.FontWeight = OzFontWeight.Bold;
            label_4.CSSUpdate();
            OzGPC_Image image_4 = new OzGPC_Image("txtHelp_save.png");

            OzGPC_Label label_5 = new OzGPC_Label("STEP 3: Upload the TXT address book");
            label_5.CSS.Text.FontSize = "16px";
            label_5.CSS.Text.FontWeight = OzFontWeight.Bold;
            label_5.CSSUpdate();

            OzGPC_Image image_5 = new OzGPC_Image("txtHelp_upload.png");

            // Widths are capped so the screenshots scale down to the container; each image then
            // gets a border and a CSSUpdate, and only the last gets a bottom margin to close the
            // list.
            image_1.CSS.Box.MaxWidth = "100%";
            image_4.CSS.Box.MaxWidth = "100%";
            image_5.CSS.Box.MaxWidth = "100%";

            image_1.CSS.Border.Border = "1px solid #cecece";
            image_1.CSSUpdate();
            image_4.CSS.Border.Border = "1px solid #cecece";
            image_4.CSSUpdate();
            image_5.CSS.Border.Border = "1px solid #cecece";
            image_5.CSS.Box.MarginBottom = "12px";
            image_5.CSSUpdate();

            list.Add(label_0);
            list.Add(label_50);
            list.Add(label_1);
            list.Add(label_2);
            list.Add(label_3);
            list.Add(image_1);
            list.Add(label_4);
            list.Add(image_4);
            list.Add(label_5);
            list.Add(image_5);

            return list;
        }
    }
}
