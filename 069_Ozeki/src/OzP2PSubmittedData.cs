/*
 * Wraps a queued user-to-user PDU with the reference it was submitted under, its submit time and
 * its validity date, for display in a list sorted by ascending submit date. The From, To and PDU
 * columns are read live from the wrapped PDU.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
    [OzA_NiceTypeName("Submit registration")]
    [DataContract(Name = "OzP2PSubmittedData", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "This is a queued message waiting for submission")]
    [OzA_ListHeader(AddButtonVisible = OzVisibility.Hidden)]
    public class OzP2PSubmittedData : OzManagedItem {
        /// <summary>
        /// The From, To and PDU columns and ToString all read this field, so it must be set before
        /// they are used.
        /// </summary>
        [DataMember] public OzPDU_U2U PDU;

        /// <summary> When did this registration record get submitted? </summary>
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        [OzA_List("Submit date")]
        [DataMember] public DateTime SubmitDate { get; set; }

        [OzA_List("Validity date")]
        [DataMember] public DateTime ValidityDate { get; set; }

        [OzA_List("Submit reference")]
        [DataMember] public string SubmitReference { get; set; }

        [OzA_List("From")]
        public string FromConnectionAndStation {
            get { return PDU.FromConnectionAndStation; }
        }

        [OzA_List("To")]
        public string ToConnectionAndStation {
            get { return PDU.ToConnectionAndStation; }
        }

        [OzA_List("PDU")]
        public string PDUType {
            get { return PDU.ToString(); }
        }

        public OzP2PSubmittedData() {
        }

        /// <summary>
        /// Both dates are captured once here: SubmitDate from the current time and ValidityDate
        /// from the PDU.
        /// </summary>
        public OzP2PSubmittedData(OzPDU_U2U pdu, string submitReference) {
            PDU = pdu;
            SubmitReference = submitReference;
            SubmitDate = OzDateTime.Now;
            ValidityDate = pdu.GetValidityDate();
        }

        public override string ToString() {
            return SubmitReference + "; " + SubmitDate.ToString() + " +" + PDU.GetValidityTimeSpan().ToString()
                + "; " + PDU.ToString();
        }
    }
}
