/*
 * Shows one contact's details page, chosen by HTTP request parameters. IndexB resolves the contact
 * from a contact ID parameter plus an address book ID parameter and looks both up through
 * OzAddressbookManager. It then swaps a new OzGPC_EntityDetails into the body container, disposing
 * the previous content. The accepted parameter names are computed once, in the static constructor,
 * from the ID names of the OzAddressBook-derived types. If a parameter or either lookup fails, the
 * page renders without replacing the body.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_ContactDetails : OzGPC_List
    {

        private static string ContactIDKeyName;
        /// <summary>
        /// The address book ID keys the page accepts. The static constructor fills this list once,
        /// and afterwards it is only read.
        /// </summary>
        private static List<string> AddressBookIDKeyNames;

        private OzGPC_Container _containerBody;

        /// <summary>
        /// When no contact resolves, the body keeps whatever content it already had.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            var contact = findContact(r);
            if (contact == null)
            {
                base.IndexB(r);
                return;
            }

            var detailPage = new OzGPC_EntityDetails(r, contact);
            OzGPC.DisposeAndNull(_containerBody.Content);
            _containerBody.Content = detailPage;
            _containerBody.Content.CSS.Box.Height = "100%";
            _containerBody.Content.CSSUpdate();
            base.IndexB(r);
        }

        private OzContact findContact(OzHttpRequestParams r)
        {
            string idOfContact, idOfAddressBook;
            if (!determineIDs(r, out idOfContact, out idOfAddressBook)) return null;
            return findContactByID(idOfContact, idOfAddressBook);
        }

        private OzContact findContactByID(string idOfContact, string idOfAddressBook)
        {
            if (!OzAddressbookManager.Instance.ContainsKey(idOfAddressBook)) return null;
            var addressBook = OzAddressbookManager.Instance[idOfAddressBook];
            if (!addressBook.ContainsKey(idOfContact)) return null;
            return addressBook[idOfContact];
        }

        /// <summary>
        /// The first request parameter, in enumeration order, whose key is a known address book ID
        /// name wins. Both values are HTML-decoded before lookup. Returns false, leaving both outs
        /// null, if the contact key or every book key is absent.
        /// </summary>
        private bool determineIDs(OzHttpRequestParams r, out string idOfContact, out string idOfAddressBook)
        {
            idOfContact = null;
            idOfAddressBook = null;

            if (!r.RequestParamList.ContainsKey(ContactIDKeyName)) return false;

            string foundAddrBookIDKeyName = "";
            foreach (var ab in r.RequestParamList)
            {
                if (AddressBookIDKeyNames.Contains(ab.Key))
                {
                    foundAddrBookIDKeyName = ab.Key;
                    break;
                }
            }

            if (String.IsNullOrEmpty(foundAddrBookIDKeyName)) return false;

            idOfContact = OzHttpUtility.HtmlDecode(r.RequestParamList[ContactIDKeyName]);
            idOfAddressBook = OzHttpUtility.HtmlDecode(r.RequestParamList[foundAddrBookIDKeyName]);
            return true;
        }

        /// <summary>
        /// Scans all assemblies for types derived from OzAddressBook and collects each distinct ID
        /// name, then appends the base type's ID name.
        /// </summary>
        static Page_ContactDetails()
        {
            ContactIDKeyName = OzEntityDescription<OzContact>.Get.IDName;
            AddressBookIDKeyNames = new List<string>();
            foreach (var addressBookType in OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzAddressBook), false))
            {
                string IDKeyName = OzEntityDescription.Create(addressBookType).IDName;
                if (!AddressBookIDKeyNames.Contains(IDKeyName)) AddressBookIDKeyNames.Add(IDKeyName);
            }

            AddressBookIDKeyNames.Add(OzEntityDescription<OzAddressBook>.Get.IDName);
        }

        public Page_ContactDetails()
        {
            CSS.Box.Flex = "1";
            CSSUpdate();
            _containerBody = new OzGPC_Container();
            _containerBody.Class = string.Empty;
            _containerBody.CSS.Box.Flex = "1";
            _containerBody.CSSUpdate();
            this.Add(_containerBody, "100%", "auto");
        }
        /// <summary>
        /// Checks IsDisposed before and after taking SYNC, so concurrent callers dispose the body
        /// only once.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (_containerBody != null)
                {
                    _containerBody.Dispose();
                    _containerBody = null;
                }
                base.Dispose();
            }
        }
    }
}
