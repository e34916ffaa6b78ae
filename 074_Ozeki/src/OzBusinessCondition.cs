/*
 * Base condition that a business procedure trigger checks against an OzContext before it starts
 * the procedure. ConditionStands here always returns false, so a subclass must override it to ever
 * pass.
 */
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("General business condition")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business procedure type")]
    [DataContract(Name = "OzBusinessCondition", Namespace = "Ozeki")]
	public class OzBusinessCondition : OzManagedItemWithVisibleName
	{
        [DataMember]
        public bool Not { get; set; }

		public virtual bool ConditionStands(OzContext context)
		{
			return false;
		}
	}
}
