/*
 * Describes one SSL binding as a managed list item: a certificate hash, an application GUID, a
 * certificate store name and an IP endpoint. Display properties marked OzA_List render these
 * values for the list, and the certificate text is looked up in the local certificate stores.
 * Equality compares the four stored values. GetHashCode sums the hashes of the OzA_List
 * properties, so computing it also triggers that store lookup.
 */
using System;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki;

[OzA_ListHeader("BindingInformations", ItemsPerPage = 20, Label = "Binding informations")]
[OzA_NiceTypeName("Binding")]

    public class OzSSLBindingInformation : OzManagedItemWithName
    {
       

        public Byte[] Hash { get; set; }

        /// <summary>
        /// Hex view of Hash; setting it replaces Hash with the parsed bytes and raises a change
        /// notification.
        /// </summary>
        public string ThumbPrint
        {
            get
            {
                return CyneTraStrings.ToHexString(Hash);
            }
            set
            {
                Hash = CyneTraStrings.FromHexStringToBytes(value);
                this.CallOnPropertyChanged("ThumbPrint");
            }
        }

        private Guid _appId;
        public Guid AppId
        {
            get { return _appId; }
            set
            {
                _appId = value;
                CallOnPropertyChanged("AppId");
            }
        }

        [OzA_List("AppId")]
        public string AppIdAndThumbprintDisplayed
        {
            get
            {
                // Renders as two lines in the list, e.g. Thumb:AB12<BR>App: followed by the GUID
                // text.
                return "Thumb:" + ThumbPrint + "<BR>App:" + _appId;
            }
        }

        private string _storeName;

        public string StoreNiceName
        {
            get { return _storeName; }
            set
            {
                _storeName = value;
                CallOnPropertyChanged("StoreName");
            }

        }

        [OzA_List("IpPort", Order=-1)]
        public string IpPortString
        {
            get
            {
                // A null endpoint displays as empty text, so the list and GetHashCode never see
                // null here.
                if (IpPort == null)
                    return string.Empty;

                return IpPort.ToString();
            }
        }

        public IPEndPoint IpPort
        {
            get;
            set;
        }


        [OzA_List("Certificate")]
        public string CertInfo
        {
            get
            {
                return displayCertInfo();
            }
        }
        private string displayCertInfo()
        {
            // Only bindings whose store name is exactly MY, compared case-sensitively, get
            // certificate text; all others show empty.
            if (StoreNiceName != "MY")
                return "";
            // Searches LocalMachine Root, LocalMachine My, CurrentUser Root, then CurrentUser My,
            // stopping at the first store with a match. Expired or invalid certificates still
            // match because validOnly is false.
            try
            {
                X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection cer = store.Certificates.Find(X509FindType.FindByThumbprint, ThumbPrint, false);
                store.Close();
                if (cer.Count == 0)
                {
                    store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadOnly);
                    cer = store.Certificates.Find(X509FindType.FindByThumbprint, ThumbPrint, false);
                    store.Close();
                }
                if (cer.Count == 0)
                {
                    store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);
                    cer = store.Certificates.Find(X509FindType.FindByThumbprint, ThumbPrint, false);
                    store.Close();
                }
                if (cer.Count == 0)
                {
                    store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);
                    cer = store.Certificates.Find(X509FindType.FindByThumbprint, ThumbPrint, false);
                    store.Close();
                }
                if (cer.Count == 0)
                    return "";
                // When several certificates match, the last one is shown.
                return cer[cer.Count - 1].ToString();
            }
            catch
            {
                // Any failure while opening or searching a store yields empty text instead of an
                // exception.
                return "";
            }
        }
        /// <summary>
        /// Passing false ignores attributes declared only on inherited members.
        /// </summary>
        private bool ContainsOzA_ListAttribute(PropertyInfo propertyInfo)
        {
            foreach (var attribute in propertyInfo.GetCustomAttributes(false))
            {
                if (attribute is OzA_List)
                    return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Sums the hashes of IpPortString, AppIdAndThumbprintDisplayed and CertInfo, the
            // OzA_List properties here, plus any such properties on derived types; none of these
            // three returns null.
            int hash = 0;
            Type t = this.GetType();
            PropertyInfo[] properties = t.GetProperties();
            foreach (var property in properties)
            {
                if (ContainsOzA_ListAttribute(property))
                {
                    object value = t.GetProperty(property.Name).GetValue(this, null);
                    hash += value.GetHashCode();
                }
            }
            return hash;
        }

        /// <summary>
        /// Equal when thumbprint, application id, store name and endpoint all match; null
        /// StoreNiceName or IpPort values match only another null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
	        if(obj is OzSSLBindingInformation)
            {
	            OzSSLBindingInformation other = obj as OzSSLBindingInformation;
                // Both sides build ThumbPrint from their Hash bytes, so this compares hash
                // contents, not array references.
                if (other.ThumbPrint.Equals(ThumbPrint))
                {
                    if (other.AppId.Equals(AppId))
                    {
                        if (string.Equals(other.StoreNiceName, StoreNiceName))
                        {
                            return object.Equals(other.IpPort, IpPort);
                        }
                    }
                }
                return false;
            }
            return false;
        }
    }
