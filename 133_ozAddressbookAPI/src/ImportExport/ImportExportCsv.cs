/*
 * Reads and writes the address book as separator-delimited text. Import uses the header row to map
 * column positions to fields and builds one ozContact per later row. It hands each contact to the
 * address book's CreateContact, then finds or creates each listed group and calls AddToGroup. Both
 * Export overloads write the same nine-column header with "; " between values. The whole-book
 * overload also fills the last column with the names of the groups that contain each contact, in a
 * form Import can read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CyneTra;

namespace ozAddressbookAPI.ImportExport
{
    internal class ImportExportCsv : ImportExportImpl
    {
        public override ContactResult Import(string fileName, OzAddressbookEventsImpl phonebook)
        {
            try
            {
                using (var sr = new StreamReader(fileName, Encoding.UTF8))
                {
                    // The header row decides which column holds which field; an empty file gives
                    // null here and the import returns Failed.
                    string headerLine = sr.ReadLine();
                    char separatorChar = OzCsv.FindSeparatorChar(headerLine);
                    if (headerLine == null)
                        return ContactResult.Failed;
                    // Upper-casing makes column matching case-insensitive, and the Trim in the
                    // switch below strips the blank left after each "; ", so " Mobile" is matched
                    // as "MOBILE".
                    string[] header = headerLine.ToUpperInvariant().Split(separatorChar);
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (line == null)
                            break;
                        string itemGroup = string.Empty;
                        string[] items = line.Split(separatorChar);
                        // The first column is always the name, whatever its heading, which is why
                        // the field loop starts at 1; the name is not trimmed.
                        var phoneBookContact = new ozContact(items[0]);
                        // Columns are walked by header position and unknown headings are ignored.
                        // A row with fewer fields than the header throws here; the catch returns
                        // Failed, and contacts created from earlier rows stay in the book.
                        for (int i = 1; i < header.Length; i++)
                        {
                            switch (header[i].Trim())
                            {
                                case "MOBILE":
                                    phoneBookContact.MobileStr = items[i].Trim();
                                    break;
                                case "TELEPHONE":
                                    phoneBookContact.TelephoneStr = items[i].Trim();
                                    break;
                                case "FAX":
                                    phoneBookContact.FaxStr = items[i].Trim();
                                    break;
                                case "EMAIL":
                                    phoneBookContact.EmailStr = items[i].Trim();
                                    break;
                                case "IM":
                                    phoneBookContact.ImStr = items[i].Trim();
                                    break;
                                case "OTHER":
                                    phoneBookContact.OtherStr = items[i].Trim();
                                    break;
                                case "COMMENT":
                                    phoneBookContact.Comment = items[i].Trim();
                                    break;
                                // Both spellings fill the same value, which is applied only after
                                // the contact has been created.
                                case "GROUPS":
                                case "GROUP":
                                    itemGroup = items[i].Trim();
                                    break;
                            }
                        }
                        // A row whose first field reads "name" in any case, such as a repeated
                        // header row, is not created as a contact.
                        if (phoneBookContact.Name.ToUpperInvariant() != "NAME")
                        {
                            phonebook.CreateContact(phoneBookContact);
                        }
                        if (!string.IsNullOrEmpty(itemGroup))
                        {
                            // Example: the export writes "A, B, " for a contact in groups A and B;
                            // splitting on commas with empty entries removed, then trimming, gives
                            // "A" and "B".
                            foreach (string name in itemGroup.Split(new char[] {','},
                                                                    StringSplitOptions.RemoveEmptyEntries))
                            {
                                string groupName = name.Trim();
                                if (groupName.Length <= 0)
                                    continue;
                                // Groups are looked up by exact name, so a new name creates a
                                // group that later rows naming it reuse.
                                ozContactGroup group = phonebook.FindGroup(groupName, PropertyType.Name);
                                if (group == null)
                                {
                                    group = new ozContactGroup(groupName);
                                    phonebook.CreateGroup(group);
                                }
                                phonebook.AddToGroup(group, phoneBookContact);
                            }
                        }
                    }
                    return ContactResult.Successful;
                }
            }
            catch (Exception)
            {
                return ContactResult.Failed;
            }
        }

        /// <summary>
        /// Group export writes empty group values; its header matches the full export.
        /// </summary>
        public override ContactResult Export(MemoryStream ms, List<ozContact> list)
        {
            try
            {
                // The writer is flushed but not disposed, because disposing it would also close
                // the caller's MemoryStream.
                var file = new StreamWriter(ms);
                file.WriteLine("Name; Mobile; Telephone; Fax; Email; Im; Other; Comment; Group");
                foreach (ozContact item in list)
                {
                    // Values are written as stored, so multi-valued fields appear comma-joined,
                    // e.g. "111,222", and fax, email and IM entries keep their scheme prefixes.
                    file.WriteLine(item.Name + "; " + item.MobileStr + "; " + item.TelephoneStr + "; " + item.FaxStr +
                                   "; " + item.EmailStr + "; " + item.ImStr + "; " + item.OtherStr + "; " +
                                   item.Comment + "; ");
                }
                file.Flush();
                return ContactResult.Successful;
            }
            catch (Exception)
            {
                return ContactResult.Failed;
            }
        }

        public override ContactResult Export(MemoryStream ms, OzAddressbookEventsImpl phonebook)
        {
            try
            {
                var file = new StreamWriter(ms);
                file.WriteLine("Name; Mobile; Telephone; Fax; Email; Im; Other; Comment; Group");
                // Membership below uses Contains, which compares contacts by name through
                // ozItem.Equals.
                foreach (ozContact contact in phonebook.Contacts)
                {
                    string inGroups = string.Empty;
                    foreach (ozContactGroup group in phonebook.Groups)
                    {
                        if (group.Contacts.Contains(contact))
                        {
                            // Each group name is followed by ", ", so a contact in A and B ends
                            // with "A, B, ", and a contact in no group gets an empty last column.
                            inGroups = inGroups + group.Name + ", ";
                        }
                    }
                    file.WriteLine(contact.Name + "; " + contact.MobileStr + "; " + contact.TelephoneStr + "; " +
                                   contact.FaxStr + "; " + contact.EmailStr + "; " + contact.ImStr + "; " +
                                   contact.OtherStr + "; " + contact.Comment + "; " + inGroups);
                }
                file.Flush();
                return ContactResult.Successful;
            }
            catch (Exception)
            {
                return ContactResult.Failed;
            }
        }
    }
}
