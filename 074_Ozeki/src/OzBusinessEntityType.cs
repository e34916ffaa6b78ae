/*
 * Managed item that records the .NET type of a business entity in field T; the business form type
 * manager holds these items.
 */
using System;
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Business entity type")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business entity type")]
    [DataContract(Name = "OzBusinessEntityType", Namespace = "Ozeki")]
	public class OzBusinessEntityType : OzManagedItem
    {
		public Type T;
    }
}
