/*
 * Reads and writes the address book as XML. A Contacts root holds one Contact element per contact,
 * carrying name and comment attributes and one Address element per stored address with a type and
 * a value. The whole-book export also adds one Group element for each group that contains the
 * contact. Export builds the text in a StringBuilder and writes it to the stream as UTF-8 bytes.
 * Import loads the whole file into an XmlDocument, turns each Contact element into an ozContact
 * through ParseContactNode, creates it in the address book, and then finds or creates its groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace ozAddressbookAPI.ImportExport
{
    internal class ImportExportXml : ImportExportImpl
    {
        public override ContactResult Import(string fileName, OzAddressbookEventsImpl phonebook)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                using (var fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read))
                using (var xmlReader = XmlReader.Create(fileStream))
                {
                    xmlDoc.Load(xmlReader);
                }

                // GetElementsByTagName matches Contact elements at any depth, with exact case.
                XmlNodeList contactList = xmlDoc.GetElementsByTagName("Contact");

                foreach (XmlNode contactNode in contactList)
                {
                    ozContact contact = ParseContactNode(contactNode);
                    // A Contact element without a name attribute yields null and is not created.
                    if (contact != null)
                    {
                        phonebook.CreateContact(contact);
                    }
                    foreach (XmlNode node in contactNode.ChildNodes)
                    {
                        // Only child elements named Group, in any case, count here; Address
                        // elements and text nodes are skipped.
                        if (!(node is XmlElement) || node.Name.ToUpperInvariant() != "GROUP")
                            continue;

                        // The group text is used untrimmed and matched by exact name; an unknown
                        // name creates a group that later contacts then reuse.
                        ozContactGroup group = phonebook.FindGroup(node.InnerText, PropertyType.Name);
                        if (group != null)
                        {
                            phonebook.AddToGroup(group, contact);
                        }
                        else
                        {
                            group = new ozContactGroup(node.InnerText);
                            phonebook.CreateGroup(group);
                            phonebook.AddToGroup(group, contact);
                        }
                    }
                }
                return ContactResult.Successful;
            }
            catch (Exception)
            {
                return ContactResult.Failed;
            }
        }

        public override ContactResult Export(MemoryStream ms, List<ozContact> list)
        {
            try
            {
                var sb = new StringBuilder();

                // The declaration states UTF-8, matching the encoding used when the text is turned
                // into bytes below.
                sb.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                sb.AppendLine("<Contacts>");

                foreach (ozContact contact in list)
                {
                    // Escape replaces XML special characters such as quotes, ampersands and angle
                    // brackets so that a name or comment cannot break the attribute.
                    sb.AppendLine("   <Contact name=\"" + SecurityElement.Escape(contact.Name) + "\"" + " comment=\"" +
                                  SecurityElement.Escape(contact.Comment) + "\">");
                    sb.Append(PropertyToXml("Mobile", contact.Mobile));
                    sb.Append(PropertyToXml("Telephone", contact.Telephone));
                    sb.Append(PropertyToXml("Fax", contact.Fax));
                    sb.Append(PropertyToXml("Email", contact.Email));
                    sb.Append(PropertyToXml("Im", contact.Im));
                    sb.Append(PropertyToXml("Other", contact.Other));
                    sb.AppendLine("   </Contact>");
                }

                sb.AppendLine("</Contacts>");

                byte[] fileContent = Encoding.UTF8.GetBytes(sb.ToString());
                // The bytes go in at the stream's current position, leaving the position after
                // them; nothing is written if building the text throws.
                ms.Write(fileContent, 0, fileContent.Length);
            }
            catch (Exception)
            {
                return ContactResult.Failed;
            }
            return ContactResult.Successful;
        }

        public override ContactResult Export(MemoryStream ms, OzAddressbookEventsImpl phonebook)
        {
            try
            {
                var sb = new StringBuilder();

                sb.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                sb.AppendLine("<Contacts>");

                foreach (ozContact contact in phonebook.Contacts)
                {
                    sb.AppendLine("   <Contact name=\"" + SecurityElement.Escape(contact.Name) + "\"" + " comment=\"" +
                                  SecurityElement.Escape(contact.Comment) + "\">");
                    sb.Append(PropertyToXml("Mobile", contact.Mobile));
                    sb.Append(PropertyToXml("Telephone", contact.Telephone));
                    sb.Append(PropertyToXml("Fax", contact.Fax));
                    sb.Append(PropertyToXml("Email", contact.Email));
                    sb.Append(PropertyToXml("Im", contact.Im));
                    sb.Append(PropertyToXml("Other", contact.Other));

                    // Membership uses Contains, which compares contacts by name through
                    // ozItem.Equals; only this overload writes Group elements.
                    foreach (ozContactGroup group in phonebook.Groups)
                    {
                        if (group.Contacts.Contains(contact))
                        {
                            sb.AppendLine("      <Group>" + SecurityElement.Escape(group.Name) + "</Group>");
                        }
                    }

                    sb.AppendLine("   </Contact>");
                }

                sb.AppendLine("</Contacts>");

                byte[] fileContent = Encoding.UTF8.GetBytes(sb.ToString());
                ms.Write(fileContent, 0, fileContent.Length);
            }
            catch (Exception)
            {
                return ContactResult.Failed;
            }
            return ContactResult.Successful;
        }

        private static string PropertyToXml(string propertyName, ICollection<string> properties)
        {
            var sb = new StringBuilder();
            // An empty list contributes nothing, so a contact with no addresses gets a Contact
            // element with no Address children.
            if (properties.Count <= 0)
                return sb.ToString();
            foreach (string address in properties)
            {
                sb.AppendLine("      <Address type=\"" + propertyName + "\" value=\"" + SecurityElement.Escape(address) +
                              "\" />");
            }
            return sb.ToString();
        }

        private static ozContact ParseContactNode(XmlNode contact)
        {
            string contactName = string.Empty;
            string comment = string.Empty;

            if (contact.Attributes != null)
            {
                foreach (XmlAttribute attribut in contact.Attributes)
                {
                    // Attribute names are matched case-sensitively, and other attributes are
                    // ignored.
                    if (attribut.Name == "name")
                    {
                        contactName = attribut.Value;
                    }
                    else if (attribut.Name == "comment")
                    {
                        comment = attribut.Value;
                    }
                }
            }

            // A missing or empty name attribute leaves contactName empty, so no contact is made.
            if (contactName == string.Empty)
                return null;
            var newContact = new ozContact(contactName) {Comment = comment};
            try
            {
                foreach (XmlNode subNode in contact.ChildNodes)
                {
                    // Non-element children such as text or comment nodes have no attribute
                    // collection and are skipped.
                    if (subNode.Attributes == null)
                        continue;
                    // The child's element name is not checked, so any element with a type
                    // attribute counts. A child without a type or value attribute, such as a Group
                    // element, throws, and the catch ends the loop while keeping the addresses
                    // read so far. Exported files put Group elements after all Address elements.
                    switch (subNode.Attributes["type"].Value.Trim().ToUpperInvariant())
                    {
                        case "MOBILE":
                            // Values are added to the lists directly, bypassing the property
                            // setters, so no prefix is added and no empty entries are dropped;
                            // exported values already carry their prefixes.
                            newContact.Mobile.Add(subNode.Attributes["value"].Value);
                            break;
                        case "TELEPHONE":
                            newContact.Telephone.Add(subNode.Attributes["value"].Value);
                            break;
                        case "FAX":
                            newContact.Fax.Add(subNode.Attributes["value"].Value);
                            break;
                        case "EMAIL":
                            newContact.Email.Add(subNode.Attributes["value"].Value);
                            break;
                        case "IM":
                            newContact.Im.Add(subNode.Attributes["value"].Value);
                            break;
                        case "OTHER":
                            newContact.Other.Add(subNode.Attributes["value"].Value);
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return newContact;
        }
    }
}
