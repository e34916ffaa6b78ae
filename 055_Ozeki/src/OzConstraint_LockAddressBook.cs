/*
 * Blocks adding, removing and updating a contact while that contact reports itself as locked, and
 * supplies the failure message shown when it does.
 */
namespace Ozeki
{
    /// <summary>
    /// Provides a constraint for Address book updating.
    /// </summary>
    public class OzConstraint_LockAddressBook : OzConstraint<OzContact>
    {
        /// <exclude/>
        private string _phoneNumberListId;

        #region Construction

        /// <exclude/>
        public OzConstraint_LockAddressBook(string phoneNumberListId)
        {
            // Stored only for equality: the lock check reads the contact itself, not this
            // identifier.
            _phoneNumberListId = phoneNumberListId;
        }

        #endregion

        public override bool Add(OzContact item)
        {
            // Returns false, refusing the change, when the contact is locked; the same check
            // guards Remove and Update.
            return !IsContactListUnderExecution(item);
        }

        public override bool Remove(OzContact item)
        {
            return !this.IsContactListUnderExecution(item);
        }

        public override bool Update(OzContact item)
        {
            return !this.IsContactListUnderExecution(item);
        }

        private bool IsContactListUnderExecution(OzContact item)
        {
            string id;
            // The identifier returned through out is discarded; only the locked flag decides.
            return item.IsLocked(out id);

        }

        public override bool Equals(object obj)
        {
            OzConstraint_LockAddressBook constraint = obj as OzConstraint_LockAddressBook;
            if (constraint != null)
            {
                // Two constraints with the same list identifier are equal, including when both
                // identifiers are null; any other object falls back to the base comparison.
                return _phoneNumberListId == constraint._phoneNumberListId;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Returns the failure message.
        /// </summary>
        /// <returns>The error message of this constraint.</returns>
        public override string ToString()
        {
            return "Cannot add, delete or modify records in the current address book, because it is used in a dialer job, that is currently running.";
        }
    }
}
