/*
 * Builds the keyword help panel from a title, a description and three step headings with
 * screenshots. Between steps two and three it places a table of the available ${Name} keywords,
 * and it wraps the whole panel in an HTML include. The label, text and image helpers each set
 * their styles and then call CSSUpdate.
 */
using System.Linq;

namespace Ozeki
{
    public class OzGPC_Keyword_Help
    {
        public static OzGPC GetHelpGPC()
        {
            OzGPC_List result = new OzGPC_List();

            OzGPC_Label title = GetHelpLabel("How to use the keyword function");
            OzGPC_Label description = GetHelpText("If you would like to create something personal you can use this function in emails body and emails subject, sms messages and text-to-speech calls. You can set keywords if you open the details of a contact.");
            // This width cap matches the 407px limit on the screenshots.
            description.CSS.Box.MaxWidth = "407px";
            description.CSSUpdate();

            OzGPC_Label step1 = GetHelpLabel("STEP 1: Create keyword-value pairs");
            OzGPC_Image step1Img = GetHelpImage("/OzKeywordHelp_ContactInfo.png");

            OzGPC_Label step2 = GetHelpLabel("STEP 2: Use keywords");
            OzGPC_Image step2Img = GetHelpImage("/OzKeywordHelp_Keyword.png");
            
            OzGPC_Label step3 = GetHelpLabel("STEP 3: Received...");
            OzGPC_Image step3Img = GetHelpImage("/OzKeywordHelp_Received.png");
            // Only the last screenshot gets a bottom margin.
            step3Img.CSS.Box.MarginBottom = "12px";
            step3Img.CSSUpdate();
             
            result.Add(title);
            result.Add(description);
            result.Add(step1);
            result.Add(step1Img);
            result.Add(step2);
            result.Add(step2Img);
            result.Add(GetKeywordsCollection());
            result.Add(step3);
            result.Add(step3Img);

            return new OzGPC_HtmlInclude(result);
        }

        private static OzGPC GetKeywordsCollection()
        {
            // Keywords are the DetailsTypes keys that start with an upper-case letter, sorted and
            // laid out two per row. middle is the row count and more is the last index. With five
            // names, middle is 2.5 and more is 4, so j runs 0, 1 and 2, and the rows hold names
            // 0-1, 2-3 and 4 alone.
            var names = OzContact.DetailsTypes.Where(x => char.IsUpper(x.Key[0])).Select(x => x.Key).OrderBy(x => x).ToList();
            double middle = names.Count / 2.0;
            double more = names.Count - 1;

            OzGPC_Table result = new OzGPC_Table();
            result.Caption = new OzGPC_Caption(new OzGPC_HtmlRaw("Possible keywords:"));

            int i = 0;
            for(int j = 0; j < middle; j++)
            {
                result.AddRow();
                result.AddCellToRow(new OzGPC_TableData(new OzGPC_HtmlRaw("${" + names[i] + "}")));
                // Adds the second cell only when a next name exists; i then moves past both names.
                if(i+1<=more)
                {
                    i++;
                    result.AddCellToRow(new OzGPC_TableData(new OzGPC_HtmlRaw("${" + names[i] + "}")));
                    i++;
                }
            }

            // With no keywords no row is added, so the table is disposed and null is returned.
            if(result.Records.Count==0)
            {
                result.Dispose();
                result = null;
                return null;
            }

            return result;
        }
        private static OzGPC_Label GetHelpLabel(string text)
        {
            OzGPC_Label label = new OzGPC_Label(text) {
                CSS = { Text =
                    {
                        FontSize = "16px",
                        FontWeight = OzFontWeight.Bold
                    }
                }
            };
            label.CSSUpdate();
            return label;
        }

        private static OzGPC_Label GetHelpText(string text)
        {
            OzGPC_Label label = new OzGPC_Label(text)
            {
                CSS = { Text =
                    {
                        TextAlign = TextAlign.Justify
                    }
                }
            };
            label.CSSUpdate();
            return label;
        }

        /// <summary>
        /// Screenshots get a light grey border and scale to the container width, up to 407px.
        /// </summary>
        private static OzGPC_Image GetHelpImage(string path)
        {
            OzGPC_Image img = new OzGPC_Image(path) {
                CSS = { Border =
                    {
                        Border = "1px solid #cecece"
                    },
                    Box =
                    {
                        Width = "100%",
                        MaxWidth = "407px"
                    }
                }
            };
            img.CSSUpdate();
            return img;
        }
    }
}
