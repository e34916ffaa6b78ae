/*
 * Parses the XML request body that DeliverXms receives into user credentials, recipient numbers
 * and message texts. The constructor selects the xmsData root in the OMS namespace, stores its
 * client attribute, and passes the outer XML of each user, xmsHead and xmsBody child to LoadUser,
 * LoadHeader or LoadBody. Each of those parses its fragment again as a standalone document and
 * stores what it finds in public fields or in the two lists. Any parse or attribute error is
 * rethrown unchanged to the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ozAppOutlookMobileService
{
    class Message
    {
        private string client;
        public string UserId;
        public string Password;
        public string ReplyPhone;
        
        private string requiredService;
        private string sourceType;

        /// <summary>
        /// Kept in document order. Duplicates are kept, and each entry becomes a separate SMS per
        /// recipient in DeliverXms.
        /// </summary>
        public LinkedList<string> Messages = new LinkedList<string>();
        public LinkedList<string> Recipients = new LinkedList<string>();
        
        private string msgContent;

        /// <summary>
        /// Malformed XML makes LoadXml throw. A root outside the OMS namespace matches nothing and
        /// leaves every field null and both lists empty.
        /// </summary>
        public Message(string xmsData)
        {
            try
            {
                XmlDocument xxmsdoc = new XmlDocument();
                xxmsdoc.LoadXml(xmsData);

                var xmlns = new XmlNamespaceManager(xxmsdoc.NameTable);
                xmlns.AddNamespace("xu", "http://schemas.microsoft.com/office/Outlook/2006/OMS");

                var xmsDataNodes = xxmsdoc.SelectNodes("/xu:xmsData", xmlns);
                
                if (xmsDataNodes != null)
                {
                    foreach (XmlNode xmsDataNode in xmsDataNodes)
                    {
                        // A root without a client attribute makes GetNamedItem return null, and
                        // reading Value then throws.
                        if (xmsDataNode.Attributes != null) client = xmsDataNode.Attributes.GetNamedItem("client").Value;
                        
                        foreach (XmlNode node in xmsDataNode.ChildNodes)
                        {
                            // Matches on node.Name, so children are recognised only when their
                            // names carry no prefix. Unknown children are ignored.
                            switch (node.Name)
                            {
                                case "user":
                                    LoadUser(node.OuterXml);
                                    break;
                                case "xmsHead":
                                    LoadHeader(node.OuterXml);
                                    break;
                                case "xmsBody":
                                    LoadBody(node.OuterXml);
                                    break;
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so DeliverXms catches and logs the
                // exception.
                throw;
            }
        }

        private void LoadUser(string xmsUser)
        {
            try
            {
                XmlDocument xUser = new XmlDocument();
                xUser.LoadXml(xmsUser);

                var xmlns = new XmlNamespaceManager(xUser.NameTable);
                xmlns.AddNamespace("xu", "http://schemas.microsoft.com/office/Outlook/2006/OMS");

                var xUserNodes = xUser.SelectNodes("/xu:user", xmlns);

                if (xUserNodes != null)
                {
                    // If an element appears more than once, the last one wins, because each match
                    // overwrites the field.
                    foreach (var xUserNode in xUserNodes)
                    {
                        foreach (XmlNode node in ((XmlNode)xUserNode).ChildNodes)
                        {
                            switch (node.Name)
                            {
                                case "userId":
                                    UserId = node.InnerText;
                                    break;
                                case "password":
                                    Password = node.InnerText;
                                    break;
                                case "replyPhone":
                                    ReplyPhone = node.InnerText;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void LoadHeader(string xmsHead)
        {
            try
            {
                XmlDocument xHead = new XmlDocument();
                xHead.LoadXml(xmsHead);

                var xmlns = new XmlNamespaceManager(xHead.NameTable);
                xmlns.AddNamespace("xu", "http://schemas.microsoft.com/office/Outlook/2006/OMS");
                
                var xHeadNodes = xHead.SelectNodes("/xu:xmsHead", xmlns);

                if (xHeadNodes != null)
                {
                    foreach (var xHeadNode in xHeadNodes)
                    {
                        foreach (XmlNode node in ((XmlNode)xHeadNode).ChildNodes)
                        {
                            switch (node.Name)
                            {
                                case "requiredService":
                                    requiredService = node.InnerText;
                                    break;
                                case "sourceType":
                                    sourceType = node.InnerText;
                                    break;
                                case "to":
                                    // Every child of "to" adds one recipient, in order, using its
                                    // inner text. Duplicate numbers are kept, so they receive the
                                    // messages twice.
                                    foreach (XmlNode recipientNode in node.ChildNodes)
                                    {
                                        Recipients.AddLast(recipientNode.InnerText);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void LoadBody(string xmsBody)
        {
            try
            {
                XmlDocument xBody = new XmlDocument();
                xBody.LoadXml(xmsBody);

                var xmlns = new XmlNamespaceManager(xBody.NameTable);
                xmlns.AddNamespace("xu", "http://schemas.microsoft.com/office/Outlook/2006/OMS");

                XmlNode xBodyNode = xBody.SelectSingleNode("/xu:xmsBody", xmlns);

                if (xBodyNode != null)
                {
                    // Stores the body's format attribute. If that attribute is missing, this line
                    // throws just as the client attribute does.
                    if (xBodyNode.Attributes != null) msgContent = xBodyNode.Attributes.GetNamedItem("format").Value;
                 
                    foreach (XmlNode node in xBodyNode.ChildNodes)
                    {
                        // Add message content if exists
                        if (node.Name == "content")
                        {
                            Messages.AddLast(node.InnerText);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
