/*
 * Base for address book back ends: it holds contacts and groups as in-memory lists and answers
 * searches, name and address lookups, and incoming subscribe or unsubscribe messages from those
 * lists. Every method that would change the book returns NotSupported here unless a subclass
 * overrides it. Import and Export choose a format handler and pass it this instance, so the
 * handler adds data through the same overridable CreateContact, CreateGroup and AddToGroup calls.
 * DoInit sets the logger and instance directory before calling OnInit.
 */
using System;
using System.Collections.Generic;


using System.Windows.Forms;

using CyneTra;
using ozAddressbookAPI.ImportExport;


namespace ozAddressbookAPI
{
    public class OzAddressbookEventsImpl : IAddressbookEvents
    {
        /// <summary>
        /// The search methods below return the stored objects themselves, so changes made by a
        /// caller affect the book.
        /// </summary>
        public List<ozContact> Contacts { get; protected set; }
        public List<ozContactGroup> Groups { get; protected set; }
        protected string InstanceDir { get; private set; }

        protected CyneTra.OzLogger LogWriter { get; private set; }
        public string AddressbookName { get; protected set; }

        public bool AddGroupName { get; protected set; }

        /// <summary>
        /// Protected, so only subclasses construct it; both lists start empty, so searches work
        /// before anything is loaded.
        /// </summary>
        protected OzAddressbookEventsImpl()
        {
            Groups = new List<ozContactGroup>();
            Contacts = new List<ozContact>();
        }

        /// <summary>
        /// The logger and directory are assigned before OnInit runs, so an override of OnInit can
        /// use them.
        /// </summary>
        public void DoInit(OzLogger logWriter, string instanceDir)
        {
            LogWriter = logWriter;
            InstanceDir = instanceDir;
            OnInit();
        }

        public virtual void OnShutdown()
        {
        }

        public virtual void OnInit()
        {
        }

        public virtual Form OnGetConfigformControl()
        {
            return null;
        }

        public virtual string OnGetConfigFormControlName()
        {
            return "";
        }

        public virtual void OnConfigure(ozHashtable settings)
        {
        }

        /// <summary>
        /// The base reports Connected without opening anything.
        /// </summary>
        public virtual ConnState OnConnect()
        {
            return ConnState.Connected;
        }

        public virtual void OnDisconnect()
        {
        }

        /// <summary>
        /// ozItem.Equals compares names, so this returns the first stored contact with the same
        /// name, whatever its Id.
        /// </summary>
        public virtual ozContact Find(ozContact contact)
        {
            return Contacts.Find(contact.Equals);
        }

        public virtual ozContact Find(string id)
        {
            return Find(id, PropertyType.Id);
        }

        public virtual ozContact Find(string property, PropertyType type)
        {
            return Contacts.Find(delegate(ozContact fContact)
                                     {
                                         switch (type)
                                         {
                                             // Any checks the Id, name and comment and the mobile,
                                             // telephone, fax, email and other lists; the IM list
                                             // is not among them.
                                             case PropertyType.Any:
                                                 return fContact.Id.Equals(property) ||
                                                        fContact.Name.Equals(property)
                                                        || fContact.Mobile.Contains(property)
                                                        || fContact.Telephone.Contains(property)
                                                        || fContact.Fax.Contains(property)
                                                        || fContact.Email.Contains(property)
                                                        || fContact.Other.Contains(property)
                                                        || fContact.Comment.Equals(property);
                                             case PropertyType.Id:
                                                 return fContact.Id.Equals(property);
                                             case PropertyType.Name:
                                                 return fContact.Name.Equals(property);
                                             case PropertyType.Mobile:
                                                 return fContact.Mobile.Contains(property);
                                             case PropertyType.Telephone:
                                                 return fContact.Telephone.Contains(property);
                                             case PropertyType.Fax:
                                                 return fContact.Fax.Contains(property);
                                             case PropertyType.Email:
                                                 return fContact.Email.Contains(property);
                                             case PropertyType.Im:
                                                 return fContact.Im.Contains(property);
                                             case PropertyType.Other:
                                                 return fContact.Other.Contains(property);
                                             case PropertyType.Comment:
                                                 return fContact.Comment.Equals(property);
                                         }
                                         return false;
                                     }

                );
        }

        /// <summary>
        /// Uses the same per-field tests as Find but returns every match; PropertyType.Any has no
        /// case here, so it yields an empty list.
        /// </summary>
        public virtual List<ozContact> FindAll(string property, PropertyType type)
        {
            return Contacts.FindAll(delegate(ozContact fContact)
                                        {
                                            switch (type)
                                            {
                                                case PropertyType.Id:
                                                    return fContact.Id.Equals(property);
                                                case PropertyType.Name:
                                                    return fContact.Name.Equals(property);
                                                case PropertyType.Mobile:
                                                    return fContact.Mobile.Contains(property);
                                                case PropertyType.Telephone:
                                                    return fContact.Telephone.Contains(property);
                                                case PropertyType.Fax:
                                                    return fContact.Fax.Contains(property);
                                                case PropertyType.Email:
                                                    return fContact.Email.Contains(property);
                                                case PropertyType.Im:
                                                    return fContact.Im.Contains(property);
                                                case PropertyType.Other:
                                                    return fContact.Other.Contains(property);
                                                case PropertyType.Comment:
                                                    return fContact.Comment.Equals(property);
                                            }
                                            return false;
                                        }

                );
        }

        public virtual ozContactGroup FindGroup(ozContactGroup group)
        {
            return Groups.Find(group.Equals);
        }

        public virtual ozContactGroup FindGroup(string id)
        {
            return FindGroup(id, PropertyType.Id);
        }

        /// <summary>
        /// Only Any, Id and Name are handled; any other type matches nothing and the result is
        /// null.
        /// </summary>
        public virtual ozContactGroup FindGroup(string property, PropertyType type)
        {
            return Groups.Find(delegate(ozContactGroup fGroup)
                                   {
                                       switch (type)
                                       {
                                           case PropertyType.Any:
                                               return
                                                   fGroup.Id.Equals(property) ||
                                                   fGroup.Name.Equals(property);
                                           case PropertyType.Id:
                                               return fGroup.Id.Equals(property);
                                           case PropertyType.Name:
                                               return fGroup.Name.Equals(property);
                                       }
                                       return false;
                                   }

                );
        }

        public virtual List<ozContactGroup> FindAllGroup(string property, PropertyType type)
        {
            return Groups.FindAll(delegate(ozContactGroup fGroup)
                                      {
                                          switch (type)
                                          {
                                              case PropertyType.Id:
                                                  return fGroup.Id.Equals(property);
                                              case PropertyType.Name:
                                                  return fGroup.Name.Equals(property);
                                          }
                                          return false;
                                      }

                );
        }

        /// <summary>
        /// Returns the name of the first contact holding the exact address in any of its six lists,
        /// or the address itself when none does, so the result is always displayable.
        /// </summary>
        public virtual string LookupName(string address)
        {
            ozContact fContact =
                Contacts.Find(delegate(ozContact contact)
                                  {
                                      return contact.Mobile.Contains(address) ||
                                             contact.Telephone.Contains(address) ||
                                             contact.Fax.Contains(address) ||
                                             contact.Email.Contains(address) ||
                                             contact.Im.Contains(address) ||
                                             contact.Other.Contains(address);
                                  }

                    );
            if (fContact == null)
            {
                return address;
            }
            return fContact.Name;
        }

        /// <summary>
        /// This and the change operations below report NotSupported unless overridden; the import
        /// handlers ignore these results.
        /// </summary>
        public virtual ContactResult CreateContact(ozContact contact)
        {
            return ContactResult.NotSupported;
        }

        public virtual ContactResult DeleteContact(ozContact contact)
        {
            return ContactResult.NotSupported;
        }

        /// <summary>
        /// Find by Id returns null when nothing matches, and that null is passed on to
        /// DeleteContact.
        /// </summary>
        public virtual ContactResult DeleteContact(string pId)
        {
            return DeleteContact(Find(pId));
        }

        public virtual ContactResult UpdateContact(ozContact oldContact, ozContact newContact)
        {
            return ContactResult.NotSupported;
        }

        public virtual ContactResult CreateGroup(ozContactGroup group)
        {
            return ContactResult.NotSupported;
        }

        public virtual ContactResult DeleteGroup(ozContactGroup group)
        {
            return ContactResult.NotSupported;
        }

        public virtual ContactResult UpdateGroup(ozContactGroup oldGroup, ozContactGroup newGroup)
        {
            return ContactResult.NotSupported;
        }

        public virtual ContactResult AddToGroup(ozContactGroup group, ozContact contact)
        {
            return ContactResult.NotSupported;
        }

        public virtual ContactResult RemoveFromGroup(ozContactGroup group, ozContact contact)
        {
            return ContactResult.NotSupported;
        }

        /// <summary>
        /// Takes the first contact whose name or any address equals the given text exactly; an
        /// unknown name comes back unchanged. The message type chooses which list is returned
        /// comma-joined: "IM:" gives IM, "EMAIL:" gives email, and anything else gives mobile.
        /// Example: Bob with mobiles 111 and 222 and type "SMS:x" gives "111,222". addressbookError
        /// is always set to empty.
        /// </summary>
        public virtual string ResolveAddr(string name, string msgType, out string addressbookError)
        {
            ozContact fContact =
                Contacts.Find(delegate(ozContact contact)
                                  {
                                      return contact.Name.Equals(name) ||
                                             contact.Mobile.Contains(name) ||
                                             contact.Telephone.Contains(name) ||
                                             contact.Fax.Contains(name) ||
                                             contact.Email.Contains(name) ||
                                             contact.Im.Contains(name) ||
                                             contact.Other.Contains(name);
                                  }

                    );
            addressbookError = string.Empty;
            if (fContact == null)
                return name;
            if (msgType.StartsWith("IM:"))
                return fContact.ImAsString();
            if (msgType.StartsWith("EMAIL:"))
                return fContact.EmailAsString();
            return fContact.MobileAsString();
        }

        /// <summary>
        /// Looks up the sender by any field, or else builds a temporary contact whose name and
        /// mobile are both the originator. Then walks the subscription-enabled groups in list order
        /// and acts on the first keyword match, returning that group's reply text, or an empty
        /// string when nothing matches.
        /// </summary>
        public virtual string ProcessIncoming(string originator, string messageData, string messageType)
        {
            ozContact phonebookContact = Find(originator, PropertyType.Any) ??
                                         new ozContact(originator, originator);
            foreach (ozContactGroup group in Groups)
            {
                if (!group.Allowsubscription)
                    continue;
                // The prefix test is case-insensitive, so keyword "JOIN" matches "join news"; an
                // empty keyword matches every message.
                if (messageData.ToUpperInvariant().StartsWith(group.Subscribekeyword.ToUpperInvariant()))
                {
                    // subscribe
                    if (!group.Contacts.Contains(phonebookContact))
                    {
                        // The contact is renamed with the group name as a prefix before it is
                        // added, e.g. sender "+4911" in group "News" becomes "News_+4911"; when
                        // the sender was found in Contacts, that stored contact is renamed. The
                        // greeting is returned to existing members as well.
                        phonebookContact.Name = group.Name + "_" + phonebookContact.Name;
                        AddToGroup(group, phonebookContact);
                    }
                    return group.Greetingmessage;
                }
                // Unsubscribe applies only to current members, and membership compares names
                // through ozItem.Equals.
                if (!group.Contacts.Contains(phonebookContact))
                    continue;
                if (messageData.ToUpperInvariant().StartsWith(group.Unsubscribekeyword.ToUpperInvariant()))
                {
                    RemoveFromGroup(group, phonebookContact);
                    return group.Byemessage;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// An unknown format returns NotSupported before any handler runs; a handler calls back
        /// into this instance to add what it reads.
        /// </summary>
        public ContactResult Import(string fileName, FormatType type)
        {
            IImportExport importExport;
            switch (type)
            {
                case FormatType.Excel:
                    importExport = new ImportExportExcel();
                    break;
                case FormatType.Csv:
                    importExport = new ImportExportCsv();
                    break;
                case FormatType.Xml:
                    importExport = new ImportExportXml();
                    break;
                default:
                    return ContactResult.NotSupported;
            }

            return importExport.Import(fileName, this);
        }

        public ContactResult Export(out System.IO.MemoryStream ms, FormatType type, ozContactGroup group)
        {
            // The stream is created before the format check so that the out parameter is assigned
            // on every path, including NotSupported.
            ms = new System.IO.MemoryStream();
            // FindGroup(group) matches by name, so the stored group's member list is exported
            // rather than the one on the passed object.
            List<ozContact> list = (group == null ? Contacts : FindGroup(group).Contacts);
            IImportExport importExport;
            switch (type)
            {
                case FormatType.Excel:
                    importExport = new ImportExportExcel();
                    break;
                case FormatType.Csv:
                    importExport = new ImportExportCsv();
                    break;
                case FormatType.Xml:
                    importExport = new ImportExportXml();
                    break;
                default:
                    return ContactResult.NotSupported;
            }
            // A group export uses the list overload, which writes no group data, while a full
            // export passes this instance so the handler can write each contact's groups.
            return group != null ? importExport.Export(ms, list) : importExport.Export(ms, this);
        }
    }
}
