namespace Ozeki
{
    /**
	 * Defines method for topup period.
	 */
    public enum OzEnum_TopupMethod
    {
        /**
		 * Set balance to amount if it is lower.
		 */
        [OzA_NiceTypeName("Set the balance to this amount if it is lower")]
        SetIfBelow,

		/**
		 * Set balance to amount.
		 */
        [OzA_NiceTypeName("Set the balance to this amount")]
        Set,

		/**
		 * Add the amount to the balance.
		 */
        [OzA_NiceTypeName("Add to the balance")]
        Add
    };
}
