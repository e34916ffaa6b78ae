/*
 * Named, persisted business event type whose T is the OzBusinessEvent class the hub instantiates
 * for it; T defaults to OzBusinessEvent. ToString shows the Name.
 */
using System;
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Business event type")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business event type")]
    [DataContract(Name = "OzBusinessEventType", Namespace = "Ozeki")]
	public class OzBusinessEventType : OzManagedItemWithVisibleName
    {
		public Type T;

		public OzBusinessEventType()
		{
			T = typeof(OzBusinessEvent);
		}

		public override string ToString()
		{
			return Name;
		}
    }
}
