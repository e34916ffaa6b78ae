/*
 * Builds a help panel of short SQL tutorials. The constructor creates a header label and a body
 * label for each of four statements (CREATE, INSERT, SELECT and DELETE) and adds them in that
 * order. All the examples use one example table, so they read as a sequence: create it, insert a
 * record, read it back, then delete that record. Two private helpers apply the styling, so every
 * header looks alike and every body label looks alike.
 */
using System.Linq;

namespace Ozeki
{
    public class OzGPC_DatabaseConnectinHelp : OzGPC_List
    {
        public OzGPC_DatabaseConnectinHelp()
        {
            // Each header carries its underline markup inside the text itself, while the header
            // helper supplies size, weight and width.
            OzGPC_Label create_tablecommand_header = CreateHelpLabelHeader("<u>CREATE:</u>");
            // Body text mixes prose with tag markup. Double <BR/> separates paragraphs, and
            // font-tagged fragments hold the example SQL, broken onto a new line at each column.
            // Adjacent literals are joined with no separator, so each piece must carry its own
            // spacing.
            OzGPC_Label create_tablecommand_text = CreateHelpLabelText("The CREATE TABLE statement is used to create a table in a database. " +
                                                                       "Tables must have separate names. They are organized into rows and columns. " +
                                                                       "Each column is an attribute with a name and type. Each columname must be individual. " +
                                                                       "The rows are called records." +
                                                                       "<BR/><BR/>" +
                                                                       "We will create a table called 'myaddressbook' in the following example:" +
                                                                       "<BR/>" +
                                                                       "<font color=\"000000\">" +
                                                                       "CREATE TABLE myaddressbook" +
                                                                       "<BR/>" +
                                                                       "(" +
                                                                       "<BR/>" +
                                                                       "name VARCHAR(255)," +
                                                                       "<BR/>" +
                                                                       "phone VARCHAR(255)," +
                                                                       "<BR/>" +
                                                                       "email VARCHAR(255)" +
                                                                       "<BR/>" +
                                                                       ");" +
                                                                       "</font>" +
                                                                       "<BR/><BR/>" +
                                                                       "You can list all the tables in the database with the '<font color=\"000000\">SHOW tables;</font>' command." +
                                                                       "<BR/>");

            OzGPC_Label insert_tablecommand_header = CreateHelpLabelHeader("<u>INSERT:</u>");
            // The INSERT example fills the three columns declared in the CREATE example, in the
            // same order. Renaming a column in one example means changing the other too.
            OzGPC_Label insert_tablecommand_text = CreateHelpLabelText("The INSERT INTO statement is used to insert new records into a table." +
                                                                       "<BR/><BR/>" +
                                                                       "Here is a simple example how we inserted a record into 'myaddressbook':" +
                                                                       "<BR/>" +
                                                                       "<font color=\"000000\">" +
                                                                       "INSERT INTO myaddressbook (name, phone, email)" +
                                                                       "<BR/>" +
                                                                       "VALUES (\"Johnny Example\", \"1-248-123-4567\", \"johnny.example@example.com\");" +
                                                                       "</font>");

            OzGPC_Label select_tablecommand_header = CreateHelpLabelHeader("<u>SELECT:</u>");
            // Shows two forms: SELECT * for every column, and an explicit list naming the table's
            // three columns.
            OzGPC_Label select_tablecommand_text = CreateHelpLabelText("The SELECT statement is used to select data from the database." +
                                                                       "<BR/><BR/>" +
                                                                       "This is how you can select all of the data from the 'myaddressbook' table:" +
                                                                       "<BR/>" +
                                                                       "<font color=\"000000\">" +
                                                                       "SELECT * FROM myaddressbook;" +
                                                                       "</font>" +
                                                                       "<BR/><BR/>" +
                                                                       "This is how we selected the required data for Ozeki Dialer:" +
                                                                       "<BR/>" +
                                                                       "<font color=\"000000\">" +
                                                                       "SELECT name, phone, email FROM myaddressbook;" +
                                                                       "</font>" +
                                                                       "<BR/>");

            OzGPC_Label delete_tablecommand_header = CreateHelpLabelHeader("<u>DELETE:</u>");
            // The DELETE example chooses the row by its name value, which matches the value the
            // INSERT example inserts.
            OzGPC_Label delete_tablecommand_text = CreateHelpLabelText("The DELETE statement is used for deleting records from a table." +
                                                                       "<BR/><BR/>" +
                                                                       "In this example we deleted the 'Johnny Example' record from the 'myaddressbook' table:" +
                                                                       "<BR/>" +
                                                                       "<font color=\"000000\">" +
                                                                       "DELETE FROM myaddressbook WHERE name=\"Johnny Example\";" +
                                                                       "</font>");

            // Labels are passed as header/body pairs, and the array order is the order they are
            // added. A new section needs both of its labels placed next to each other here.
            AddItems(new OzGPC[]
            {
                create_tablecommand_header,
                create_tablecommand_text,
                insert_tablecommand_header,
                insert_tablecommand_text,
                select_tablecommand_header,
                select_tablecommand_text,
                delete_tablecommand_header,
                delete_tablecommand_text
            });
        }

        /// <summary>
        /// Headers get the "20px" argument and the bolder weight. The CSS initializer has no new,
        /// so it sets Width, TextAlign and FontWeight on the CSS, Box and Text objects the label
        /// already owns, rather than replacing them.
        /// </summary>
        private OzGPC_Label CreateHelpLabelHeader(string text)
        {
            return new OzGPC_Label(text, "20px")
            {
                CSS =
                    {
                        Box =
                        {
                            Width = "100%"
                        },

                        Text =
                        {
                            TextAlign = TextAlign.Left,
                            FontWeight = OzFontWeight.Bolder
                        }
                    }
            };
        }

        /// <summary>
        /// Same full-width, left-aligned layout as the header helper, but with "16px",
        /// OzColor.DarkGray and no font weight set. The nested initializer again writes into the
        /// label's existing CSS objects.
        /// </summary>
        private OzGPC_Label CreateHelpLabelText(string text)
        {
            return new OzGPC_Label(text, "16px", OzColor.DarkGray)
            {
                CSS =
                    {
                        Box =
                        {
                            Width = "100%"
                        },

                        Text =
                        {
                            TextAlign = TextAlign.Left
                        }
                    }
            };
        }
    }
}
