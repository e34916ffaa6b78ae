/*
 * Holds supplied login credentials and an expected pair to check them against, given directly or
 * extracted from an xmsUser XML document. The three-argument constructor parses the XML once;
 * IsValidUser then compares both pairs exactly.
 */
using System;
using System.ServiceModel;
using System.Xml;
using System.Windows.Forms;
using System.Net.Security;
using Microsoft.Win32;
using ozAppOutlookMobileService;


namespace ozAppOutlookMobileService
{   
    class User
    {

        #region private fields

        private readonly string username;
        private readonly string password;
        private readonly string xmsUser;
        /// <summary>
        /// Empty by default, so XML without a userId element leaves only an empty username able to
        /// pass IsValidUser.
        /// </summary>
        private readonly string xmsUsername = "";
        private readonly string xmsPassword = "";

        #endregion

        // Constructor using username and password specifically
        public User(string xmsUsername, string xmsPassword, string username, string password)
        {
            this.xmsUsername = xmsUsername;
            this.xmsPassword = xmsPassword;
            this.username = username;
            this.password = password;
        }

        // Parses through the XML to store the username and password
        public User(string xmsUser, string username, string password)
        {
            this.xmsUser = xmsUser;
            this.username = username;
            this.password = password;

            try
            {
                // Parse through and identify the username and password required to connect to the MobileService
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(this.xmsUser);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                // The xmsUser root must be in this namespace; otherwise nothing is selected and
                // both expected values stay empty.
                nsmgr.AddNamespace("xu", "http://schemas.microsoft.com/office/Outlook/2006/OMS");

                XmlNodeList nodes = doc.SelectNodes("/xu:xmsUser", nsmgr);

                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        foreach (XmlNode innerNode in node.ChildNodes)
                        {
                            // Name includes any prefix, so prefixed children such as xu:userId
                            // match no case; a repeated element overwrites the earlier value.
                            switch (innerNode.Name)
                            {
                                case "userId": xmsUsername = innerNode.InnerText; break;
                                case "password": xmsPassword = innerNode.InnerText; break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Malformed XML reaches the caller as the XmlException from LoadXml.
                throw;
            }
        }

        // Validates the username and password to login to the MobileService
        public bool IsValidUser()
        {
            // Ordinal, case-sensitive comparison; a null username or password throws here instead
            // of returning false.
            return username.Equals(xmsUsername) && password.Equals(xmsPassword);
        }
    }
}
