/*
 * Builds a fixed tutorial for importing a spreadsheet address book, entirely in the constructor,
 * by adding headings, paragraphs, screenshots and figure captions to this list itself. The labels
 * carry inline HTML in their text, so headings, bold text and justified paragraphs come from that
 * markup rather than from CSS. The only CSS change is the font size of the introduction paragraph.
 * Nothing is kept in fields, so the content is fixed once the list is constructed.
 */
namespace Ozeki
{
    public class OzGPC_AddressBook_XLSX_Help : OzGPC_List
    {
        public OzGPC_AddressBook_XLSX_Help()
        {
            // The numbering of the variables has gaps and does not affect the output; only the
            // sequence of Add calls below decides what appears and where.
            OzGPC_Label label_0 = new OzGPC_Label("<h1>Tutorial guide for importing an address book in XLSX file format</h1>");
            OzGPC_Label label_2 = new OzGPC_Label("<p align=justify><b>You can import any XLSX file you just need to find a data management software that can save your work in CSV format. In this tutorial we will show you how to write an Ozeki Dialer compatible XLSX file using Microsoft Excel and import that XLSX file to an Ozeki Dialer contact list. This software can keep your contact list synchronized with your XLSX file. Making an address book with Microsoft Excel is very easy, for more help please follow this tutorial.</b></p>");

            OzGPC_Label label_4 = new OzGPC_Label("<h2>Step 1: Making an address book with Microsoft Excel</h2>");
            OzGPC_Label label_5 = new OzGPC_Label("<p align=justify><b>You only need to manage 3 columns (names, telephone numbers and e-mail addresses)</b>. The first column contains the names of the contacts. It is mandatory to fill out this column. The 2nd and 3rd columns are optional. However you cannot dial or send SMS to the contact if the telephone number of the person is not given in the Excel sheet and you cannot send an e-mail to the contact if his or her e-mail address is missing.</p>");
            OzGPC_Label label_7 = new OzGPC_Label("<p align=justify><b>You can add telephone numbers in any kind of format you prefer. In Figure 1 you can see an example of an Excel sheet compatible with Ozeki Dialer's XLSX file upload.</b></p>");

            // Each screenshot is followed by a caption label that names it Figure 1, 2 or 3; keep
            // each image next to its caption in the Add sequence when reordering.
            OzGPC_Image image_9 = new OzGPC_Image("UnsavedExcelDocument.png");
            OzGPC_Label label_11 = new OzGPC_Label("<b>Figure 1</b>: The Microsoft Excel document is ready to be saved.");

            OzGPC_Label label_13 = new OzGPC_Label("<h2>Step 2: Saving the Microsoft Excel document as a CSV file</h2>");
            OzGPC_Label label_15 = new OzGPC_Label("<p align=justify>Saving your document is easy. <b>For more help please look at the following images.</b> You just need to <b>click on 'File' menu 'Save As'</b> then <b>choose 'CSV (Comma delimited)' as the file format</b> (<b>Figure 2</b>). CSV (Comma delimited) can store special characters. This can be useful for storing contact names.</p>");
            OzGPC_Image image_17 = new OzGPC_Image("SavingExcelDocument.png");
            OzGPC_Label label_19 = new OzGPC_Label("<b>Figure 2</b>: Choosing 'CSV (Comma delimited)' as the file format");

            OzGPC_Label label_21 = new OzGPC_Label("<p align=justify>It is time to <b>choose the destination directory</b> and to <b>give a file name</b> to save your Excel document in. Finally <b> click on the 'Save' button </b> (<b>Figure 3</b>). You will see a few popup messages, just choose to continue every time a new window pops up.</p>");
            OzGPC_Image image_23 = new OzGPC_Image("SavingExcelDocument2.png");
            OzGPC_Label label_25 = new OzGPC_Label("<b>Figure 3</b>: Clicking on the 'Save' button. <b>After saving you can close Excel.</b>");

            // Steps 3 and 4 are text only, with no screenshots or figure captions.
            OzGPC_Label label_27 = new OzGPC_Label("<h2>Step 3: Uploading the XLSX file to Ozeki Dialer</h2>");
            OzGPC_Label label_29 = new OzGPC_Label("<p align=justify>On the Ozeki Dialer address book page <b>click on 'Create new address book', choose 'Excel', give a name to your addressbook, choose the CSV file, upload the file</b> and when you are ready <b>click 'Ok'</b>.</p>");

            OzGPC_Label label_31 = new OzGPC_Label("<h2>Step 4: Keeping the XLSX file synchronized with Ozeki Dialer</h2>");
            OzGPC_Label label_33 = new OzGPC_Label("<p align=justify>Synchronizing Ozeki Dialer with your XLSX file is necessary for keeping your address book up to date. Here is how you can do it. On the Ozeki Dialer address book page you can see the address books which were already added. Just <b>click the 'Refresh' button next to the address book</b> you would like to synchronize and it will automatically refresh.</p>");
            // A bare line break added last gives spacing after the final paragraph.
            OzGPC_Label label_34 = new OzGPC_Label("<br/>");
            
            // 1.17em scales the introduction relative to the font size it inherits; CSSUpdate
            // follows the change, as in the other help lists.
            label_2.CSS.Text.FontSize = "1.17em";
            label_2.CSSUpdate();

            // Nineteen controls are added: headings, paragraphs, three images with their captions,
            // and the closing line break.
            this.Add(label_0);
            this.Add(label_2);
            this.Add(label_4);
            this.Add(label_5);
            this.Add(label_7);
            this.Add(image_9);
            this.Add(label_11);
            this.Add(label_13);
            this.Add(label_15);
            this.Add(image_17);
            this.Add(label_19);
            this.Add(label_21);
            this.Add(image_23);
            this.Add(label_25);
            this.Add(label_27);
            this.Add(label_29);
            this.Add(label_31);
            this.Add(label_33);
            this.Add(label_34);
        }
    }
}
