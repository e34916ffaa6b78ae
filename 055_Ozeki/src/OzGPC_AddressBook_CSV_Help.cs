/*
 * Builds the long CSV import tutorial as a fixed list of HTML labels and screenshots, all created
 * and added in the constructor, so the content exists as soon as the object is made.
 * OzAddressBook_CSV names this type in its help attribute. The text covers preparing a
 * three-column sheet, saving it as comma-delimited CSV, uploading it and later refreshing the book
 * to resynchronise.
 */
namespace Ozeki
{
    public class OzGPC_AddressBook_CSV_Help : OzGPC_List
    {
        /// <summary>
        /// Labels carry raw HTML headings and paragraphs, so their text renders as markup. Only the
        /// intro gets extra CSS, a larger font, followed by CSSUpdate.
        /// </summary>
        public OzGPC_AddressBook_CSV_Help()
        {
            var labelTitle = new OzGPC_Label("<h1>Tutorial guide for importing an address book in CSV file format</h1>");
            var labelIntro = new OzGPC_Label("<p align=justify><b>You can import any CSV file you just need to find a data management software that can save your work in CSV format. In this tutorial we will show you how to write an Ozeki Dialer compatible CSV file using Microsoft Excel and import that CSV file to an Ozeki Dialer contact list. This software can keep your contact list synchronized with your CSV file. Making an address book with Microsoft Excel is very easy, for more help please follow this tutorial.</b></p>");
            labelIntro.CSS.Text.FontSize = "1.17em";
            labelIntro.CSSUpdate();

            var labelStep1Title = new OzGPC_Label("<h2>Step 1: Making an address book with Microsoft Excel</h2>");
            // States the column rule the tutorial teaches: the name comes first and is required,
            // while phone and e-mail are optional but needed for calling, messaging or e-mailing.
            var labelStep1Columns = new OzGPC_Label("<p align=justify><b>You only need to manage 3 columns (names, telephone numbers and e-mail addresses)</b>. The first column contains the names of the contacts. It is mandatory to fill out this column. The 2nd and 3rd columns are optional. However you cannot dial or send SMS to the contact if the telephone number of the person is not given in the Excel sheet and you cannot send an e-mail to the contact if his or her e-mail address is missing.</p>");
            var labelStep1Formats = new OzGPC_Label("<p align=justify><b>You can add telephone numbers in any kind of format you prefer. In Figure 1 you can see an example of an Excel sheet compatible with Ozeki Dialer's CSV file upload.</b></p>");
            // Images use the bare file name constants from OzAddressbook_Tutorial_Pictures. The
            // figure numbers in the captions must stay in step with the order in which the images
            // are added below.
            var imgFigure1 = new OzGPC_Image(OzAddressbook_Tutorial_Pictures.Excel_Unsaved);
            var labelFigure1 = new OzGPC_Label("<b>Figure 1</b>: The Microsoft Excel document is ready to be saved.");

            var labelStep2Title = new OzGPC_Label("<h2>Step 2: Saving the Microsoft Excel document as a CSV file</h2>");
            var labelStep2SaveAs = new OzGPC_Label("<p align=justify>Saving your document is easy. <b>For more help please look at the following images.</b> You just need to <b>click on 'File' menu 'Save As'</b> then <b>choose 'CSV (Comma delimited)' as the file format</b> (<b>Figure 2</b>). CSV (Comma delimited) can store special characters. This can be useful for storing contact names.</p>");
            var imgFigure2 = new OzGPC_Image(OzAddressbook_Tutorial_Pictures.Excel_Save);
            var labelFigure2 = new OzGPC_Label("<b>Figure 2</b>: Choosing 'CSV (Comma delimited)' as the file format");
            var labelStep2Destination = new OzGPC_Label("<p align=justify>It is time to <b>choose the destination directory</b> and to <b>give a file name</b> to save your Excel document in. Finally <b> click on the 'Save' button </b> (<b>Figure 3</b>). You will see a few popup messages, just choose to continue every time a new window pops up.</p>");
            var imgFigure3 = new OzGPC_Image(OzAddressbook_Tutorial_Pictures.Excel_Save2);
            var labelFigure3 = new OzGPC_Label("<b>Figure 3</b>: Clicking on the 'Save' button. <b>After saving you can close Excel.</b>");

            var labelStep3Title = new OzGPC_Label("<h2>Step 3: Uploading the CSV file to Ozeki Dialer</h2>");
            var labelStep3Upload = new OzGPC_Label("<p align=justify>On the Ozeki Dialer address book page <b>click on 'Create new address book', choose 'Excel', give a name to your addressbook, choose the CSV file, upload the file</b> and when you are ready <b>click 'Ok'</b>.</p>");

            var labelStep4Title = new OzGPC_Label("<h2>Step 4: Keeping the CSV file synchronized with Ozeki Dialer</h2>");
            // Tells the reader that pressing Refresh next to the book resynchronises it with the
            // file.
            var labelStep4Refresh = new OzGPC_Label("<p align=justify>Synchronizing Ozeki Dialer with your CSV file is necessary for keeping your address book up to date. Here is how you can do it. On the Ozeki Dialer address book page you can see the address books which were already added. Just <b>click the 'Refresh' button next to the address book</b> you would like to synchronize and it will automatically refresh.</p>");
            var labelLineBreak = new OzGPC_Label("<br/>");

            // Add order is display order: title and intro, then each step's title, text, figure
            // and caption, ending with a line-break label for spacing.
            Add(labelTitle);
            Add(labelIntro);
            Add(labelStep1Title);
            Add(labelStep1Columns);
            Add(labelStep1Formats);
            Add(imgFigure1);
            Add(labelFigure1);
            Add(labelStep2Title);
            Add(labelStep2SaveAs);
            Add(imgFigure2);
            Add(labelFigure2);
            Add(labelStep2Destination);
            Add(imgFigure3);
            Add(labelFigure3);
            Add(labelStep3Title);
            Add(labelStep3Upload);
            Add(labelStep4Title);
            Add(labelStep4Refresh);
            Add(labelLineBreak);
        }
    }
}
