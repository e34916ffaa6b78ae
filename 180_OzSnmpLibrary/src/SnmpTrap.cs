/*
 * Parses a received trap datagram into its fields and a table of variable bindings keyed by OID
 * text. The constructor picks the PDU elements by position according to the version integer: 0
 * reads the v1 layout and 1 reads the v2 layout. The getters report fields that the layout lacks
 * as "null", and for the timestamp they take the value from the first binding.
 */
using System.Collections;
using System.Text;

namespace OzSnmpLibrary {
    public class SnmpTrap : SnmpSequence {

        private readonly SnmpSequence full;
        private readonly SnmpInteger version;
        private readonly SnmpOctetString community;
        private readonly SnmpSequence trapPdu;

        // use only for v1
        private readonly SnmpOid oid;
        private readonly SnmpIpAddress agent;
        private readonly SnmpInteger gtc;
        private readonly SnmpInteger stc;
        private readonly SnmpTimeTicks timeStamp;

        // use only for v2+
        private readonly SnmpInteger requestId;

        private readonly SnmpSequence varList;
        private readonly Hashtable varListTable = new Hashtable();

        public SnmpTrap(byte[] enc) : base(enc) {
            // The datagram decodes to a single message sequence at index 0. The base constructor
            // has also parsed the same bytes into this object.
            full = (SnmpSequence) new SnmpSequence(enc).GetSnmpObjectAt(0);
            version = (SnmpInteger) full.GetSnmpObjectAt(0);
            community = (SnmpOctetString) full.GetSnmpObjectAt(1);
            trapPdu = (SnmpSequence) full.GetSnmpObjectAt(2);

            // Version 0 expects an enterprise OID, an IPv4 address, two integers, a TimeTicks and
            // the bindings, in that order. An element of a different type throws
            // InvalidCastException.
            if ((int) version.GetValue() == 0) {
                oid = (SnmpOid) trapPdu.GetSnmpObjectAt(0);
                agent = (SnmpIpAddress) trapPdu.GetSnmpObjectAt(1);
                gtc = (SnmpInteger) trapPdu.GetSnmpObjectAt(2);
                stc = (SnmpInteger) trapPdu.GetSnmpObjectAt(3);
                timeStamp = (SnmpTimeTicks) trapPdu.GetSnmpObjectAt(4);
                varList = (SnmpSequence) trapPdu.GetSnmpObjectAt(5);
            } else if ((int) version.GetValue() == 1) {
                requestId = (SnmpInteger) trapPdu.GetSnmpObjectAt(0);
                gtc = (SnmpInteger) trapPdu.GetSnmpObjectAt(1);
                stc = (SnmpInteger) trapPdu.GetSnmpObjectAt(2);
                varList = (SnmpSequence) trapPdu.GetSnmpObjectAt(3);
            }
            GetVars(varList);
        }

        private void ParseVarList(SnmpSequence seq) {
            foreach (var t in seq.Sequence) {
                var tmpSeq = t as SnmpSequence;
                if (tmpSeq != null) {
                    ParseVarList(tmpSeq);
                }
            }
        }

        public string GetVarList() {
            var echo = new StringBuilder();
            foreach (DictionaryEntry pair in varListTable) {
                echo.Append(string.Format("Key = {0}, Value = {1}\n", pair.Key, pair.Value));
            }
            return echo.ToString();
        }

        public void ParseVarList() {
            ParseVarList(varList);
        }

        private void GetVars(SnmpSequence seq) {
            foreach (var t in seq.Sequence) {
                var tmpSeq = t as SnmpSequence;
                if (tmpSeq != null) {
                    // Two-element bindings become entries mapping OID text to value text; a
                    // repeated OID makes Hashtable.Add throw ArgumentException.
                    if (tmpSeq.Size() == 2) {
                        var key = tmpSeq.GetSnmpObjectAt(0).ToString();
                        var val = tmpSeq.GetSnmpObjectAt(1).ToString();
                        
                        varListTable.Add(key, val);
                    }
                    else ParseVarList(tmpSeq);
                }
            }
        }

        public Hashtable GetVars() {
            return varListTable;
        }

        public string GetVersion() {
            return version.ToString();
        }

        public string GetOid() {
            // Returns the text "null" when the version has no OID slot.
            return oid == null ? "null" : oid.ToString();
        }

        public string GetAgentAddress() {
            return agent == null ? "null" : agent.ToString();
        }

        public string GetGtc() {
            return gtc.ToString();
        }

        public string GetStc() {
            return stc.ToString();
        }

        public string GetTimeStamp() {
            // For version "0" this is the TimeTicks field. Otherwise it is the value text of the
            // first binding, and it throws if varList is empty or its first element is not a
            // sequence.
            return GetVersion().Equals("0") ? timeStamp.ToString() : ((SnmpSequence) varList.GetSnmpObjectAt(0)).GetSnmpObjectAt(1).ToString();
        }

        public bool ContainsKey(string key) {
            return varListTable.ContainsKey(key);
        }

        public string GetValue(string key) {
            // Scans linearly with Equals and returns "" when no key matches.
            foreach (DictionaryEntry item in varListTable)
                if (item.Key.Equals(key))
                    return (string) item.Value;
            return "";
        }
    }
}
