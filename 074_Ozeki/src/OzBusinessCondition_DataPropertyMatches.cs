/*
 * Condition carrying a data type, a property name and a property value; its ConditionStands
 * returns false for every context.
 */
using System;

namespace Ozeki
{
        [OzA_NiceTypeName("Data available in context")]
	public class OzBusinessCondition_DataPropertyMatches : OzBusinessCondition
	{
        public Type DataType;
        public string PropertyName;
        public string PropertyValue;

		public override bool ConditionStands(OzContext context)
		{
			return false;
		}
	}
}
