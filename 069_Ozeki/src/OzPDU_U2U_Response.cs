/*
 * Abstract base for reply messages that adds RequestID; subclasses override Command with their own
 * constant.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzPDU_U2U_Response", Namespace = "Ozeki")]

	public abstract class OzPDU_U2U_Response : OzPDU_U2U
	{
		public const string CommandID = "36d6af6d-6647-441c-a6be-98abd84db5e7";

		[DataMember]
		public override string Command {
			get {
				return CommandID;
			}
		}

		[DataMember]
		public String RequestID;
	}
}
