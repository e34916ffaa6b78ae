/*
 * Holds a named group of contacts and the settings ProcessIncoming uses for keyword subscription.
 * When Allowsubscription is true, a message starting with Subscribekeyword adds the sender and
 * returns Greetingmessage, and one starting with Unsubscribekeyword removes a member and returns
 * Byemessage. Contacts holds the member objects, and membership tests compare names through
 * ozItem.Equals.
 */
using System;
using System.Collections.Generic;

namespace ozAddressbookAPI
{
    [Serializable]
    public class ozContactGroup : ozItem
    {
        public List<ozContact> Contacts { set; get; }
        public string Useraccount { set; get; }
        public string Subscribekeyword { set; get; }
        public string Greetingmessage { set; get; }
        public string Unsubscribekeyword { set; get; }
        public string Byemessage { set; get; }
        public bool Allowsubscription { set; get; }

        /// <summary>
        /// Copies the Id, name, account, keywords and messages, but not the members or
        /// Allowsubscription, so the copy starts with no members and subscription off.
        /// </summary>
        public ozContactGroup(ozContactGroup pGroup)
        {
            Allowsubscription = false;
            Contacts = new List<ozContact>();
            Id = pGroup.Id;
            Name = pGroup.Name;
            Useraccount = pGroup.Useraccount;
            Subscribekeyword = pGroup.Subscribekeyword;
            Greetingmessage = pGroup.Greetingmessage;
            Unsubscribekeyword = pGroup.Unsubscribekeyword;
            Byemessage = pGroup.Byemessage;
        }

        /// <summary>
        /// Every text setting starts empty rather than null, so ProcessIncoming can upper-case the
        /// keywords; an empty keyword still matches every message once subscription is enabled. The
        /// Id is a new Guid.
        /// </summary>
        public ozContactGroup(string pName)
        {
            Allowsubscription = false;
            Byemessage = string.Empty;
            Unsubscribekeyword = string.Empty;
            Greetingmessage = string.Empty;
            Subscribekeyword = string.Empty;
            Useraccount = string.Empty;
            Contacts = new List<ozContact>();
            Id = Guid.NewGuid().ToString();
            Name = pName;
        }

        public ozContactGroup(string pId, string pName) : this(pName)
        {
            Id = pId;
        }

        public ozContactGroup(string pId,
                              string pName,
                              string pUseraccount,
                              string pSubscribekeyword,
                              string pGreetingmessage,
                              string pUnsubscribekeyword,
                              string pByemessage,
                              bool pAllowsubscription)
            : this(pId, pName)
        {
            Useraccount = pUseraccount;
            Subscribekeyword = pSubscribekeyword;
            Greetingmessage = pGreetingmessage;
            Unsubscribekeyword = pUnsubscribekeyword;
            Byemessage = pByemessage;
            Allowsubscription = pAllowsubscription;
        }
    }
}
