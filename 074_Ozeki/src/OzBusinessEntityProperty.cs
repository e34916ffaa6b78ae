/*
 * Named, managed item describing one business entity property, with PropertyType holding the .NET
 * type of its values; entity descriptions keep these in an OzBusinessEntityPropertyManager.
 */
using System;
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Business entity property")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business entity property")]
    [DataContract(Name = "OzBusinessEntityProperty", Namespace = "Ozeki")]
	public class OzBusinessEntityProperty : OzManagedItemWithVisibleName
    {
        public Type PropertyType;		
    }
}
