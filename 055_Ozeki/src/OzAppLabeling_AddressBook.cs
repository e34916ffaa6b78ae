/*
 * Supplies the Address Book application's labeling: brand, product name, contact website and
 * email, a product description and the shared desktop icon. AppType links back to
 * OzAppAddressBook, whose DefaultLabel returns this class's Instance. Instance is a lazily created
 * shared object, though the public constructor still allows separate instances.
 */
namespace Ozeki
{
    using System;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;

    [DataContract(Name = "OzAppLabeling_AddressBook", Namespace = "Ozeki")]
    public class OzAppLabeling_AddressBook : OzAppLabeling
    {
        /// <summary>
        /// Guards first creation in Instance so that concurrent first calls build only one object.
        /// </summary>
        private static readonly object _sync = new object();
        private static OzAppLabeling_AddressBook _instance;
        #region OzAttributeProperties

        public override string BrandName
        {
            get
            {
                return "OZEKI";
            }
        }

        public override string ProductName
        {
            get
            {
                return "AddressBook";
            }
        }

        public override Type AppType
        {
            get
            {
                return typeof(OzAppAddressBook);
            }
        }

        public override string Website
        {
            get
            {
                return "www.contacts-vendor.example";
            }
        }

        public override string Email
        {
            get
            {
                return "info@contacts-vendor.example";
            }
        }
        #endregion

        /// <summary>
        /// The verbatim string keeps its line breaks and the leading indentation of the second and
        /// third lines.
        /// </summary>
        public override string ProductDescription
        {
            get
            {
                return @"You can create or import address books.
                You can setup multiple address books and keep them up to date. They can be imported from various sources, such as text files, Excel files, SQL databases or LDAP directories.
                You can also enter contact details manually.";
            }
        }
        /// <summary>
        /// Uses the same constant as the application, so both show one image.
        /// </summary>
        public override string Icon
        {
            get
            {
                return OzAppAddressBook.Desktop_icon;
            }
        }

        /// <summary>
        /// The unlocked check skips the lock once the object exists. The locked check stops two
        /// threads from both creating it.
        /// </summary>
        public static OzAppLabeling_AddressBook Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_AddressBook();
                        }
                    }
                }
                return _instance;
            }
        }

        public OzAppLabeling_AddressBook()
        {
           
        }
    }
}
