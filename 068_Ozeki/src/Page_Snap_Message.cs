/*
 * Data-contract types for message tags: a serializable list in which each entry holds one TagName
 * and TagValue pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[Serializable]
	[CollectionDataContractAttribute(Name = "OzMessageTagsHandle", Namespace = "Ozeki")]
	public class OzMessageTagsHandle : List<OzMessageTag>
	{
		public OzMessageTagsHandle() : base()
		{
		}
	}

	[Serializable]
	[DataContractAttribute(Name = "OzMessageTag", Namespace = "Ozeki")]
	public class OzMessageTag
	{
		[DataMember]
		public string TagName;
		[DataMember]
		public string TagValue;
	}
}
