/*
 * Condition carrying a DataType field; its ConditionStands returns false for every context.
 */
using System;

namespace Ozeki
{
 
        [OzA_NiceTypeName("Data available in context")]
	public class OzBusinessCondition_DataAvailableInContext : OzBusinessCondition
	{
        public Type DataType;
		public override bool ConditionStands(OzContext context)
		{
			return false;
		}
	}
}
