namespace Ozeki
{
    /// <summary>
    /// How often a balance top-up runs; values are explicit, so keep existing numbers stable if
    /// they are stored, and Disabled is zero, the default of an unset field.
    /// </summary>
    public enum OzEnum_TopupPeriod
    {
        /**
			* Topup disabled.
			*/
        [OzA_NiceTypeName("Disabled")]
        Disabled = 0,

		/**
		* Topup the balance daily.
		*/
        [OzA_NiceTypeName("Daily")]
        Daily = 1,

		/**
		* Topup the balance weekly.
		*/
        [OzA_NiceTypeName("Weekly")]
        Weekly = 2,

		/**
		* Topup the balance every two weeks.
		*/
        [OzA_NiceTypeName("Fortnightly")]
        Fortnightly = 3,

		/**
		* Topup the balance monthly.
		*/
        [OzA_NiceTypeName("Monthly")]
        Monthly = 4
    };
}
