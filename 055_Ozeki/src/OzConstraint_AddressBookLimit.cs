using Ozeki.Ext.Business;

namespace Ozeki
{
    /// <summary>
    /// Provides a constraint for Address book adding.
    /// </summary>
    public class OzConstraint_AddressBookLimit : OzConstraint<OzContact>
    {
        private OzLimitationAddressLimit _defaultLimit = new OzLimitationAddressLimit();

        public OzConstraint_AddressBookLimit()
        {
        }
        /// <summary>
        /// The add is allowed only while the item count is below MaxValue.
        /// </summary>
        public override bool Add(OzContact item)
        {
            return this.MaxValue() > ItemManager.Count;
        }

        /// <summary>
        /// The limit the program's license gives (see ReturnValue): the state of its best license
        /// and the address limitation (ADR) that license holds, if any.
        /// </summary>
        public int MaxValue()
        {
            OzLicenseCodeManager licenses = OzLicenseCodeManager.Instance;
            OzLicenseCode code = licenses.GetBestLicenseCode(ProgramSettings.ProductCode);
            OzLimitation limitation = null;
            string value;
            if (code != null && code.Limitations.TryGetValue(OzLimitationAddressLimit.GetShortCode, out value))
            {
                limitation = new OzLimitationAddressLimit();
                limitation.SetValue(value);
            }
            return ReturnValue(licenses.GetLicenseState(ProgramSettings.ProductCode), limitation);
        }

        /// <summary>
        /// Maps a license state to a limit: licensed uses the limitation value, or 0 when it is
        /// null; not licensed uses the default limit; every other state gives 0.
        /// </summary>
        private int ReturnValue(OzLicenseState state, OzLimitation limitation)
        {
            switch (state)
            {
                case OzLicenseState.Activated:
                    if (limitation == null)
                    {
                        return 0;
                    }
                    else
                    {
                        // int.Parse throws if the limitation value is not an integer string.
                        return int.Parse(limitation.GetValue());
                    }
                case OzLicenseState.Expired:
                    return 0;
                case OzLicenseState.NotLicensed:
                    return int.Parse(_defaultLimit.DefaultValue);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the failure message.
        /// </summary>
        /// <returns>The error message of this constraint.</returns>
        public override string ToString()
        {
            return "Cannot add contact details, because you have reached the license limitation for maximum addressbook entries.";
        }
    }//OzConstraint_AddressBookLimit
}
