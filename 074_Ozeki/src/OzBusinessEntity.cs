/*
 * Named, managed business entity whose constructor stamps its creation time from OzDateTime.Now.
 * That time is stored as a data member and shown in lists as Created.
 */
using System;
using System.Runtime.Serialization;

using Ozeki.Core;
using Ozeki.Token;

namespace Ozeki
{
    [OzA_NiceTypeName("Business entity")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business entity, that represents a cog in the business system")]
    [DataContract(Name = "OzBusinessEntity", Namespace = "Ozeki")]
	public class OzBusinessEntity : OzManagedItemWithVisibleName
    {
        [DataMember]
		[OzA_List("Created")]
		public DateTime CreateDate;
      
        public OzBusinessEntity()
        {
            CreateDate = OzDateTime.Now;
        }

		
    }
}
