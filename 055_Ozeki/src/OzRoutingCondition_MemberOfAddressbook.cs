/*
 * Decides whether a message passes routing by looking for its sender or receiver address among the
 * entries of one chosen addressbook. The addressbook is serialized only through its ID, which is
 * resolved back to an object on load. Match refuses to match until Configured reports both an
 * addressbook and an enabled check, so a condition that is not fully set up never matches.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzRoutingCondition_MemberOfAddressbook", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Member of addressbook", ShortName = "Addressbook")]
    [OzA_Icon("OzAddressBook_Standard.svg")]
    [OzA_Description("This routing option checks if the sender or receiver is a part of any selected addressbook.")]
    [OzA_FormHeader(DescriptionLabel = "This routing option checks if the sender or receiver is a part of any selected addressbook.")]
    public class OzRoutingCondition_MemberOfAddressbook : OzRoutingCondition
    {
        [DataMember]
        [OzA_Form("PerformCheck", Label = "Check", GroupBox = "Member of addressbook", Type = typeof(OzGPC_CheckBox), Description = "Check message sender/recipient in Addressbook", After = "Addressbook membership check", TabPage = "General")]
        public bool PerformCheck { get; set; }

        public enum OzMemberOfAddressbookCheckType : byte
        {
            [OzA_NiceTypeName("Sender")]
            Sender = 0,
            [OzA_NiceTypeName("Receiver")]
            Receiver = 1,
        }

        [DataMember]
        [OzA_Form("CheckType", Label = "Check", GroupBox = "Member of addressbook", Description = "Communication is allowed if the sender/receiver is member of the addressbook", TabPage = "General")]
        public OzMemberOfAddressbookCheckType CheckType { get; set; }

        /// <summary>
        /// Not a data member itself; it is persisted and restored through AddressbookID.
        /// </summary>
        [OzA_Form("Addressbook", Label = "Addressbook", GroupBox = "Member of addressbook", Description = "Find address in:", Type = typeof(OzGPC_ComboBoxAddressBook))]
        public OzAddressBook Addressbook { get; set; }

        protected override string GetName()
        {
            // String concatenation turns a null Addressbook into empty text, so this works before
            // an addressbook is chosen, e.g. "Addressbook name:  Check: Sender".
            return "Addressbook name: " + Addressbook + " Check: " + CheckType;
        }

        [DataMember]
        public string AddressbookID
        {
            get
            {
                if (Addressbook == null)
                    return null;
                else
                    return Addressbook.ID;
            }
            set
            {
                // A null ID leaves the current Addressbook as it is rather than clearing it.
                if (value != null)
                    Addressbook = OzAddressbookManager.Instance[value];
            }
        }

        public OzRoutingCondition_MemberOfAddressbook()
        {
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Only fresh instances are reset; loaded ones keep their deserialized PerformCheck
            // value.
            if (createAction == OzCreateAction.Created)
                PerformCheck = false;
        }

        public override bool Match(OzMessage env)
        {
            // Checking Configured first guarantees Addressbook is non-null before it is
            // dereferenced below.
            if (env == null || !Configured())
                return false;
            switch (CheckType)
            {
                case OzMemberOfAddressbookCheckType.Sender:
                    {
                        // Matches when any entry of the addressbook has a value equal to the
                        // message's FromAddress.
                        return Addressbook.Select().Contains(x => x.Select().Contains(y => y.DataValue == env.FromAddress));
                    }
                case OzMemberOfAddressbookCheckType.Receiver:
                    {
                        return Addressbook.Select().Contains(x => x.Select().Contains(y => y.DataValue == env.ToAddress));
                    }
                default:
                    // Reached only for CheckType values outside the two named members, such as a
                    // raw byte of 2.
                    return false;
            }
        }

        public override bool Configured()
        {
            return Addressbook != null && PerformCheck;
        }
    }
}
