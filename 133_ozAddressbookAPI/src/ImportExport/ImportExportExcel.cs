/*
 * Reads and writes contacts as an Excel XML spreadsheet. Import loads the file into an XmlDocument
 * and maps each column by the header text in the first Row. It builds one ozContact per row and
 * hands it, with its groups, to the phonebook through CreateContact, FindGroup, CreateGroup and
 * AddToGroup. Both Export overloads write GetHeader, then one ten-cell Row per contact in the
 * header's column order, then GetFooter, all as UTF-8 into the caller's MemoryStream. Every
 * overridden method turns any exception into ContactResult.Failed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security;
using System.Xml;

namespace ozAddressbookAPI.ImportExport
{ 
    /// <summary>
    /// Excel xml parser. Uses reference 'System.Xml'
    /// </summary>
    class ImportExportExcel : ImportExportImpl
    {
        #region Constants

        /// <summary>
        /// Element name searched for anywhere in the document, so rows of every worksheet are read.
        /// </summary>
        private const string EXCEL_ROW = "Row";
        /// <summary>
        /// First-cell text that marks the header row, which Import skips instead of storing it as a
        /// contact.
        /// </summary>
        private const string EXCEL_NAME = "NAME";
        /// <summary>
        /// Header names are compared after Trim and ToUpperInvariant, so "Tel", " tel " and "TEL"
        /// all match.
        /// </summary>
        private const string EXCEL_TEL = "TEL";
        private const string EXCEL_MOBILE = "MOBILE";
        private const string EXCEL_TELEPHONE = "TELEPHONE";
        private const string EXCEL_FAX = "FAX";
        private const string EXCEL_EMAIL = "EMAIL";
        private const string EXCEL_MSN = "MSN";
        private const string EXCEL_AOL = "AOL";
        private const string EXCEL_SKYPE = "SKYPE";
        private const string EXCEL_GTALK = "GTALK";
        private const string EXCEL_IM = "IM";
        private const string EXCEL_OTHER = "OTHER";
        /// <summary>
        /// Both spellings route the cell into the row's group list.
        /// </summary>
        private const string EXCEL_GROUPS = "GROUPS";
        private const string EXCEL_GROUP = "GROUP";
        /// <summary>
        /// Splits a Groups cell on import; the phonebook export joins group names with the same
        /// character.
        /// </summary>
        private const char Separator = ',';
        /// <summary>
        /// Export appends ".000" milliseconds to this, giving the DateTime text the s21 cell style
        /// expects.
        /// </summary>
        private const string C_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss";
        /// <summary>
        /// Namespace of the ss:Index attribute that a cell carries when earlier cells were omitted.
        /// </summary>
        private const string EXCEL_NS = "urn:schemas-microsoft-com:office:spreadsheet";

        #endregion

        # region Import

        /// <summary>
        /// Import from excel file
        /// </summary>
        /// <param name="fileName">name of the import file</param>
        /// <param name="phonebook">generating addressbook</param>
        /// <returns>success, or fail</returns>
        public override ContactResult Import(string fileName, OzAddressbookEventsImpl phonebook)
        {
            try
            {
                // Disposing the reader at the end of the using block also closes the file stream
                // it wraps.
                using (XmlTextReader reader = new XmlTextReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    // Resolvers are cleared on both the reader and the document, so no external
                    // DTD or entity is fetched while loading.
                    reader.XmlResolver = null;
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(reader);

                    // Selecting all 'Row' elements
                    XmlNodeList rows = doc.GetElementsByTagName(EXCEL_ROW);
                    // Header text by column, the first cell of a column winning
                    Dictionary<int, string> headers = new Dictionary<int, string>();
                    // The header row's column positions come from ColumnsOf, so a header with
                    // skipped cells still lines up with the data rows.
                    int[] headerColumns = rows.Count > 0 ? ColumnsOf(rows[0]) : new int[0];
                    for (int k = 0; k < headerColumns.Length; k++)
                    {
                        // If two header cells resolve to the same column through ss:Index, only
                        // the first one's text is kept.
                        if (!headers.ContainsKey(headerColumns[k]))
                            headers.Add(headerColumns[k], rows[0].ChildNodes[k].InnerText);
                    }
                    // Cycling the excel sheet rows
                    foreach (XmlNode row in rows)
                    {
                        // Groups contact belongs to
                        string groupStr = string.Empty;
                        // Cycling one excel row
                        // Column 0 is always the name and is consumed by the ozContact
                        // constructor, so property columns start after it; a row whose empty
                        // name cell was omitted starts with a later column and has no name.
                        int[] columns = ColumnsOf(row);
                        // A row with no cells has no columns[0]; the resulting exception ends the
                        // whole import with Failed.
                        bool hasName = columns[0] == 0;
                        // A row whose first cell sits at a later column gets an empty name, and
                        // all of its cells are read as properties.
                        ozContact cont = new ozContact(hasName ? row.ChildNodes[0].InnerText : string.Empty);
                        // The header row is visited here as well; its "Mobile", "Email" and
                        // similar cells are added to a contact that is discarded at the NAME
                        // check.
                        for (int j = hasName ? 1 : 0; j < row.ChildNodes.Count; j++)
                        {
                            // The column meaning is taken from the first Row, the header, at the
                            // same column, honouring explicit cell index attributes. A cell beyond
                            // the header's columns is ignored, as are unknown headers.
                            string header;
                            // A column with no header cell maps to an empty string and matches no
                            // case. The Name, Comment and Create date headers also fall through,
                            // so exported comments and creation times are not read back.
                            switch ((headers.TryGetValue(columns[j], out header) ? header : string.Empty).Trim().ToUpperInvariant())
                            {
                                // TEL and MOBILE both fill the Mobile list, so a sheet with both
                                // columns yields two mobile entries.
                                case EXCEL_TEL: // The following add calls are adding contact properties.
                                case EXCEL_MOBILE:
                                    cont.Mobile.Add(row.ChildNodes[j].InnerText);
                                    break;
                                case EXCEL_TELEPHONE:
                                    cont.Telephone.Add(row.ChildNodes[j].InnerText);
                                    break;
                                case EXCEL_FAX:
                                    cont.Fax.Add(row.ChildNodes[j].InnerText);
                                    break;
                                case EXCEL_EMAIL:
                                    cont.Email.Add(row.ChildNodes[j].InnerText);
                                    break;
                                // All instant-messaging column names collapse into the single Im
                                // list.
                                case EXCEL_MSN:
                                case EXCEL_AOL:
                                case EXCEL_SKYPE:
                                case EXCEL_GTALK:
                                case EXCEL_IM:
                                    cont.Im.Add(row.ChildNodes[j].InnerText);
                                    break;
                                case EXCEL_OTHER:
                                    cont.Other.Add(row.ChildNodes[j].InnerText);
                                    break;
                                case EXCEL_GROUPS:  // Group we have to create
                                case EXCEL_GROUP:
                                    // A later Groups column in the same row overwrites an earlier
                                    // one; only the last is used.
                                    groupStr = row.ChildNodes[j].InnerText;
                                    break;
                            }
                        }
                        // Drops the header row. The test uses the contact's Name, so a header
                        // whose first cell is not "Name" becomes an ordinary contact.
                        if (cont.Name.ToUpperInvariant() != EXCEL_NAME)
                        {
                            // The result of CreateContact is not checked; group assignment runs
                            // even if the contact was not added.
                            phonebook.CreateContact(cont);

                            // For example, "Friends, Work," splits into "Friends", " Work" and "".
                            // Trimming and the length check keep "Friends" and "Work" and drop the
                            // empty trailing piece left by the export.
                            foreach (string group in groupStr.Split(( Separator)))
                            {
                                string name = group.Trim();
                                if (name.Length > 0)
                                {
                                    // If there is no group with the specified name, we crerate it.
                                    ozContactGroup contactGroup = phonebook.FindGroup(name, PropertyType.Name);
                                    if (contactGroup != null)
                                    {
                                        phonebook.AddToGroup(contactGroup, cont);
                                    }
                                    else
                                    {
                                        // A new group is created once; later rows naming it find
                                        // it through FindGroup.
                                        contactGroup = new ozContactGroup(name);
                                        phonebook.CreateGroup(contactGroup);
                                        phonebook.AddToGroup(contactGroup, cont);
                                    }

                                }
                            }
                        }
                    }
                }
                // Reached only when every row went through without an exception.
                return ContactResult.Successful;
            }
            catch (Exception)
            {
                return ContactResult.Failed;
            }
        }

        /// <summary>
        /// Column index of each cell of the row, following ss:Index attributes
        /// </summary>
        private static int[] ColumnsOf(XmlNode row)
        {
            // One entry per child node, aligned with row.ChildNodes so callers can index both with
            // the same position.
            int[] columns = new int[row.ChildNodes.Count];
            int column = -1;
            for (int k = 0; k < columns.Length; k++)
            {
                // Text or whitespace nodes have no Attributes collection, hence the null check.
                XmlAttribute index = row.ChildNodes[k].Attributes == null ? null : row.ChildNodes[k].Attributes["Index", EXCEL_NS];
                // ss:Index is 1-based, and a cell without it follows the previous one. Cells with
                // no index, no index, then Index="5" map to columns 0, 1 and 4, and the next plain
                // cell maps to 5.
                column = index != null ? XmlConvert.ToInt32(index.Value) - 1 : column + 1;
                columns[k] = column;
            }
            return columns;
        }

        #endregion


        #region Export

        /// <summary>
        /// Exports contactgroup contacts
        /// </summary>
        /// <param name="ms">memory stream for export to (full file)</param>
        /// <param name="list">group to export</param>
        /// <returns>successful or failed</returns>
        public override ContactResult Export(MemoryStream ms, List<ozContact> list)
        {
            try
            {
                // The header opens the Workbook, Table and header row, so it has to be written
                // before any contact row.
                ms.Write(GetHeader(list.Count), 0, GetHeader(list.Count).Length);
                foreach (ozContact cont in list)
                {
                    string time = cont.CreateTime.ToString(C_TIME_FORMAT);
                    // Cells follow the header order: Name, Mobile, Telephone, Fax, Email, Im,
                    // Other, Comment, Create date, Groups. This overload has no group data, so the
                    // last cell is left empty.
                    string line = "<Row>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.Name) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.MobileStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.TelephoneStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.FaxStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.EmailStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.ImStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.OtherStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.Comment) + "</Data></Cell>\r\n"
                                  + "    <Cell ss:StyleID=\"s21\"><Data ss:Type=\"DateTime\">" + time + ".000</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\"></Data></Cell>\r\n"
                                  + "</Row>";
                    // Same UTF-8 encoding as the header's XML declaration; GetBytes writes no
                    // byte-order mark.
                    byte[] outBuffer = System.Text.Encoding.UTF8.GetBytes(line);
                    ms.Write(outBuffer, 0, outBuffer.Length);
                }
                // Closes the elements GetHeader opened; without it the stream would not be
                // well-formed XML.
                ms.Write(GetFooter(), 0, GetFooter().Length);
                return ContactResult.Successful;
            }
            catch (Exception)
            {
                return ContactResult.Failed;
            }
        }

        /// <summary>
        /// Exports all contacts and contact groups with all information
        /// </summary>
        /// <param name="ms">memory stream for export to (full file)</param>
        /// <param name="phonebook">addressbook to export</param>
        /// <returns>successful or failed</returns>
        public override ContactResult Export(MemoryStream ms, OzAddressbookEventsImpl phonebook)
        {
            try
            {
                // The count gives the header's ExpandedRowCount, so it must equal the number of
                // rows written below.
                ms.Write(GetHeader(phonebook.Contacts.Count), 0, GetHeader(phonebook.Contacts.Count).Length);
                foreach (ozContact cont in phonebook.Contacts)
                {
                    string list = string.Empty;
                    // Selecting the contact's groups
                    foreach (ozContactGroup group in phonebook.Groups)
                    {
                        // Membership is a Contains lookup on each group's contact list, so every
                        // contact is checked against all groups.
                        if (group.Contacts.Contains(cont))
                        {
                            // Every name gets a trailing comma, e.g. "Friends,Work,". Import's
                            // Split on Separator reads this back, discarding the empty last piece.
                            list += group.Name + ",";
                        }
                    }
                    string time = cont.CreateTime.ToString(C_TIME_FORMAT);
                    string line = "<Row>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.Name) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.MobileStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.TelephoneStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.FaxStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.EmailStr) + "</Data></Cell>  \r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.ImStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.OtherStr) + "</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(cont.Comment) + "</Data></Cell>\r\n"
                                  + "    <Cell ss:StyleID=\"s21\"><Data ss:Type=\"DateTime\">" + time + ".000</Data></Cell>\r\n"
                                  + "    <Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(list) + "</Data></Cell>\r\n"
                                  + "</Row>";
                    byte[] outBuffer = System.Text.Encoding.UTF8.GetBytes(line);
                    ms.Write(outBuffer, 0, outBuffer.Length);
                }
                ms.Write(GetFooter(), 0, GetFooter().Length);
                return ContactResult.Successful;
            }
            catch (Exception)
            {
                return ContactResult.Failed;
            }
        }


        /// <summary>
        /// Generates the export file header
        /// </summary>
        /// <param name="rows">the rows count of the export file in contacts</param>
        private static byte[] GetHeader(int rows)
        {
            // The string splices in ss:ExpandedRowCount as rows + 1, counting the header row; 3
            // contacts give 4. ExpandedColumnCount 10 matches the ten cells every row writes.
            string C_XML_EASY_HEADER = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Workbook xmlns=""urn:schemas-microsoft-com:office:spreadsheet""
 xmlns:o=""urn:schemas-microsoft-com:office:office""
 xmlns:x=""urn:schemas-microsoft-com:office:excel""
 xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet""
 xmlns:html=""http://www.w3.org/TR/REC-html40"">
 <DocumentProperties xmlns=""urn:schemas-microsoft-com:office:office"">
  <Author>OzekiNG</Author>
  <LastAuthor>OzekiNG</LastAuthor>
  <Created>2008-02-18T14:55:28Z</Created>
  <Company>Ozeki</Company>
  <Version>10.2625</Version>
 </DocumentProperties>
 <OfficeDocumentSettings xmlns=""urn:schemas-microsoft-com:office:office"">
  <DownloadComponents/>
  <LocationOfComponents HRef=""file:///D:\""/>
 </OfficeDocumentSettings>
 <ExcelWorkbook xmlns=""urn:schemas-microsoft-com:office:excel"">
  <WindowHeight>8772</WindowHeight>
  <WindowWidth>18828</WindowWidth>
  <WindowTopX>1248</WindowTopX>
  <WindowTopY>972</WindowTopY>
  <ProtectStructure>False</ProtectStructure>
  <ProtectWindows>False</ProtectWindows>
 </ExcelWorkbook>
 <Styles>
  <Style ss:ID=""Default"" ss:Name=""Normal"">
   <Alignment ss:Vertical=""Bottom""/>
   <Borders/>
   <Font x:CharSet=""238""/>
   <Interior/>
   <NumberFormat/>
   <Protection/>
  </Style>
  <Style ss:ID=""s21"">
   <NumberFormat ss:Format=""General Date""/>
  </Style>
 </Styles>
 <Worksheet ss:Name=""Munka1"">
  <Table ss:ExpandedColumnCount=""10""" + " ss:ExpandedRowCount=\"" + (rows + 1) + @""" x:FullColumns=""1""
   x:FullRows=""1"" ss:DefaultRowHeight=""13.2"">
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Column ss:AutoFitWidth=""0"" ss:Width=""100""/>
   <Row>
    <Cell><Data ss:Type=""String"">Name</Data></Cell>
    <Cell><Data ss:Type=""String"">Mobile</Data></Cell>
    <Cell><Data ss:Type=""String"">Telephone</Data></Cell>
    <Cell><Data ss:Type=""String"">Fax</Data></Cell>
    <Cell><Data ss:Type=""String"">Email</Data></Cell>
    <Cell><Data ss:Type=""String"">Im</Data></Cell>
    <Cell><Data ss:Type=""String"">Other</Data></Cell>
    <Cell><Data ss:Type=""String"">Comment</Data></Cell>
    <Cell><Data ss:Type=""String"">Create date</Data></Cell>
    <Cell><Data ss:Type=""String"">Groups</Data></Cell>
   </Row>";

            // Encoded as UTF-8 to match the encoding declared on the first line of the header.
            return Encoding.UTF8.GetBytes(C_XML_EASY_HEADER);
        }

        /// <summary>
        /// Generates the export file footer
        /// </summary>
        /// <returns>formatted footer string</returns>
        private static byte[] GetFooter()
        {
            // Closes the Table, Worksheet and Workbook opened by GetHeader, adding the worksheet
            // options between them.
            return Encoding.UTF8.GetBytes(@"</Table>
  <WorksheetOptions xmlns=""urn:schemas-microsoft-com:office:excel"">
   <PageSetup>
    <PageMargins x:Bottom=""0.984251969"" x:Left=""0.78740157499999996""
     x:Right=""0.78740157499999996"" x:Top=""0.984251969""/>
   </PageSetup>
   <Selected/>
   <Panes>
    <Pane>
     <Number>3</Number>
     <ActiveRow>4</ActiveRow>
    </Pane>
   </Panes>
   <ProtectObjects>False</ProtectObjects>
   <ProtectScenarios>False</ProtectScenarios>
  </WorksheetOptions>
 </Worksheet>
 </Workbook>");
        }

        # endregion


    }
}
