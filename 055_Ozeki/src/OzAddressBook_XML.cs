/*
 * Defines the importable XML address book. The Extension constant drives the uploader, the
 * validator and GetExtension, the overrides give the template link and the online page number, and
 * GetHelpGPC builds a short help tab.
 */
using Ozeki.Ext.Business;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("XML address book", ShortName = "XML")]
    [OzA_Icon("OzAddressBook_XML.svg", Mini16x16 = "OzAddressBook_XMLMini.svg")]
    [DataContract(Name = "OzAddressBook_XML", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "You may import address book from XML files.")]
    [OzA_Description("Import your address book from an XML file, which was written in the required format. By choosing 'Help' you can see more.")]
    public class OzAddressBook_XML : OzAddressBookWithAttachment
    {
        
        /// <summary>
        /// The one place where the accepted file type is set; the upload filter, the validator and
        /// GetExtension all read it.
        /// </summary>
        private const string Extension = ".xml";

        [OzA_Form("Upload", Label = "", Type = typeof(OzGPC_UploaderWithExtension), InitParameters = new object[] { Extension }, Order = 1000, GroupBox = "XML file upload", TabPage = "File upload")]
        [DataMember()]
        [OzA_Validator(typeof(OzValidator_Extension), Parameters = new object[] { Extension })]
        public override string Upload { get; set; }

        protected override string GetExtension()
        {
            return Extension;
        }

        protected override string GetHelpLink()
        {
            // Anchor markup with a relative path to the XML template.
            return " <a href=XML/template.xml>template.xml</a>";
        }

        /// <summary>
        /// Initialize OzAddressBook_XML object
        /// </summary>
        public OzAddressBook_XML()
        {
            // Empty, not null, until a file is uploaded.
            this.Upload = string.Empty;
        }

        protected override int GetOnlinePageNumber()
        {
            return 2912;
        }

        public override OzGPC GetHelpGPC()
        {
            // Unlike the other file types, this help list has no online-help label and only two
            // steps: a title, a download line, then heading and screenshot pairs, in Add order.
            OzGPC_List list = new OzGPC_List();

            OzGPC_Label label_0 = new OzGPC_Label("<b>Importing an address book in XML file format</b>");

            OzGPC_Label label_1 = new OzGPC_Label("Please download <a href=XLSX/template.xlsx>template.xlsx</a> to start this tutorial.");
            OzGPC_Label label_2 = new OzGPC_Label("<b>STEP 1: Open 'template.xlsx'</b>");
            label_2.CSS.Text.FontSize = "16px";
            label_2.CSSUpdate();
            OzGPC_Image image_1 = new OzGPC_Image("UnsavedExcelDocument.png");

            OzGPC_Label label_3 = new OzGPC_Label("<b>STEP 2: Save it as XML</b>");
            label_3.CSS.Text.FontSize = "16px";
            label_3.CSSUpdate();
            OzGPC_Image image_2 = new OzGPC_Image("Saving_as_xml.png");

            // Both screenshots get a border and a CSSUpdate, but neither gets a width cap or a
            // bottom margin.
            image_1.CSS.Border.Border = "1px solid #cecece";
            image_1.CSSUpdate();
            image_2.CSS.Border.Border = "1px solid #cecece";
            image_2.CSSUpdate();

            list.Add(label_0);
            list.Add(label_1);
            list.Add(label_2);
            list.Add(image_1);
            list.Add(label_3);
            list.Add(image_2);

            return list;
        }
    }//OzAddressBook_XML
}
