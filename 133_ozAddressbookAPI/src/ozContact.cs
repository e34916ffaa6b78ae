/*
 * Holds a contact: an Id, a name, a comment, a creation time and six address lists (mobile,
 * telephone, fax, email, IM, other). Each list also has a string form that splits and joins on
 * commas. The fax, email and IM setters rebuild their lists without empty entries and give each
 * entry a scheme prefix. The mobile, telephone and other setters keep the given list object and
 * remove an empty entry from it. Constructors chain from the name-only one, which assigns a new
 * Guid as Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ozAddressbookAPI
{
    [Serializable]
    public class ozContact : ozItem
    {
        private List<string> mobile = new List<string>();
        private List<string> telephone = new List<string>();
        private List<string> fax = new List<string>();
        private List<string> email = new List<string>();
        private List<string> im = new List<string>();
        private List<string> other = new List<string>();
        private string comment = string.Empty;
        /// <summary>
        /// Set when the object is built, unless a constructor overwrites it.
        /// </summary>
        private DateTime createTime = DateTime.Now;

        /// <summary>
        /// Copy constructor: the new lists are separate objects with the same entries, so changing
        /// the copy's lists leaves the source alone; Id and CreateTime are kept. Fax, email and IM
        /// go through their setters, where entries that are already prefixed stay unchanged.
        /// </summary>
        public ozContact(ozContact pContact)
        {
            Id = pContact.Id;
            Name = pContact.Name;
            Mobile = new List<string>(pContact.mobile);
            Telephone = new List<string>(pContact.Telephone);
            Fax = new List<string>(pContact.Fax);
            Email = new List<string>(pContact.Email);
            Im = new List<string>(pContact.Im);
            Other = new List<string>(pContact.Other);
            Comment = pContact.Comment;
            CreateTime = pContact.CreateTime;
        }

        public ozContact(string pName)
        {
            Id = Guid.NewGuid().ToString();
            Name = pName;
        }

        /// <summary>
        /// Example: "111, 222" gives mobiles "111" and "222". Entries are added directly, so an
        /// empty piece, as in "111,", stays as an empty string.
        /// </summary>
        public ozContact(string pName, string pMobile) : this(pName)
        {
            foreach (string address in pMobile.Split(new char[] {','}))
            {
                mobile.Add(address.Trim());
            }
        }

        /// <summary>
        /// The given Id replaces the Guid assigned by the chained constructor.
        /// </summary>
        public ozContact(string pId, string pName, string pMobile) : this(pName, pMobile)
        {
            Id = pId;
        }

        public ozContact(string pName, string pMobile, string pTelephone, string pFax, string pEmail,
                         string pIm, string pOther, string pComment, DateTime pCreateTime)
            : this(pName, pMobile)
        {
            foreach (string address in pTelephone.Split(new char[] {','}))
            {
                telephone.Add(address.Trim());
            }

            Fax = pFax.Split(new char[] {','}).Select(address => address.Trim()).ToList();

            Email = pEmail.Split(new char[] {','}).Select(address => address.Trim()).ToList();

            Im = pIm.Split(new char[] {','}).Select(address => address.Trim()).ToList();

            foreach (string address in pOther.Split(new char[] {','}))
            {
                other.Add(address.Trim());
            }

            comment = pComment;
            createTime = pCreateTime;
        }

        public ozContact(string pId,
                         string pName,
                         string pMobile,
                         string pTelephone,
                         string pFax,
                         string pEmail,
                         string pIm,
                         string pOther,
                         string pComment,
                         DateTime pCreateTime)
            : this(pName, pMobile, pTelephone, pFax, pEmail, pIm, pOther, pComment, pCreateTime)
        {
            Id = pId;
        }

        public List<string> Mobile
        {
            set
            {
                // Keeps the caller's list instance, so later changes to that list show up in this
                // contact.
                mobile = value;
                mobile.Remove(string.Empty);
            }
            get { return mobile; }
        }

        public string MobileStr
        {
            // Pieces are not trimmed: "1, 2" stores "1" and " 2". The getter joins entries with
            // "," and no space.
            set { Mobile = value.Split(new char[] {','}).ToList(); }
            get { return string.Join(",", mobile.ToArray()); }
        }


        public List<string> Telephone
        {
            set
            {
                telephone = value;
                telephone.Remove(string.Empty);
            }
            get { return telephone; }
        }

        public string TelephoneStr
        {
            set { Telephone = value.Split(new char[] {','}).ToList(); }
            get { return string.Join(",", telephone.ToArray()); }
        }

        public List<string> Fax
        {
            set
            {
                fax = new List<string>();
                foreach (string s in value)
                {
                    if (s == string.Empty)
                        continue;
                    fax.Add(!s.StartsWith("fax://") ? "fax://" + s : s);
                }
            }
            get { return fax; }
        }

        public string FaxStr
        {
            set { Fax = value.Split(new char[] {','}).ToList(); }
            get { return string.Join(",", fax.ToArray()); }
        }

        public List<string> Email
        {
            set
            {
                email = new List<string>();
                foreach (string s in value)
                {
                    if (s == string.Empty)
                        continue;
                    email.Add(!s.StartsWith("email://") ? "email://" + s : s);
                }
            }
            get { return email; }
        }

        public string EmailStr
        {
            set { Email = value.Split(new char[] {','}).ToList(); }
            get { return string.Join(",", email.ToArray()); }
        }

        public List<string> Im
        {
            set
            {
                im = new List<string>();
                foreach (string s in value)
                {
                    if (s == string.Empty)
                        continue;
                    im.Add(!s.StartsWith("im://") ? "im://" + s : s);
                }
            }
            get { return im; }
        }

        public string ImStr
        {
            set { Im = value.Split(new char[] {','}).ToList(); }
            get { return string.Join(",", im.ToArray()); }
        }

        public List<string> Other
        {
            set
            {
                other = value;
                other.Remove(string.Empty);
            }
            get { return other; }
        }

        public string OtherStr
        {
            set { Other = value.Split(new char[] {','}).ToList(); }
            get { return string.Join(",", other.ToArray()); }
        }

        public string Comment
        {
            set { comment = value; }
            get { return comment; }
        }

        public DateTime CreateTime
        {
            set { createTime = value; }
            get { return createTime; }
        }

        /// <summary>
        /// Gives the same result as the MobileStr getter; ResolveAddr returns these joined strings.
        /// </summary>
        public string MobileAsString()
        {
            return string.Join(",", Mobile.ToArray());
        }

        public string TelephoneAsString()
        {
            return string.Join(",", Telephone.ToArray());
        }

        public string FaxAsString()
        {
            return string.Join(",", Fax.ToArray());
        }

        public string EmailAsString()
        {
            return string.Join(",", Email.ToArray());
        }

        public string ImAsString()
        {
            return string.Join(",", Im.ToArray());
        }

        public string OtherAsString()
        {
            return string.Join(",", Other.ToArray());
        }
    }
}
