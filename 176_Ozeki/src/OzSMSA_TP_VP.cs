/*
 * Validity period field that only supplies its description; everything else comes from the base
 * type.
 */
using System;
using Ozeki;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzSMSA_TP_VP", Namespace = "Ozeki")]
	public class OzSMSA_TP_VP : OzSMSA {
		public override string GetDescription() {
			return "Validity Period";
		}
	}
}
