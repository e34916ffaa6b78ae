/*
 * Parses a reply datagram into the version, the community, the PDU fields and a table of variable
 * bindings keyed by OID text. The constructor does all the work once. It decodes the outer
 * message, picks the PDU's elements by position, then GetVars turns each two-element binding into
 * a key/value string pair. The getters only read the stored fields.
 */
using System.Collections;
using System.Text;

namespace OzSnmpLibrary {
    public class SnmpResponse : SnmpSequence {
        private readonly SnmpSequence full;
        private readonly SnmpInteger version;
        private SnmpOctetString community;
        private readonly SnmpSequence responsePdu;
        private readonly SnmpInteger gtc;
        private readonly SnmpInteger stc;
        private readonly SnmpInteger timeStamp;
        private readonly SnmpSequence varList;
        private readonly Hashtable varListTable = new Hashtable();

        public SnmpResponse(byte[] enc) : base(enc) {
            // Decoding the whole datagram yields a one-element list that holds the message
            // sequence, so element 0 is the message. The base constructor has already parsed the
            // same bytes into this object.
            full = (SnmpSequence) new SnmpSequence(enc).GetSnmpObjectAt(0);
            version = (SnmpInteger) full.GetSnmpObjectAt(0);
            community = (SnmpOctetString) full.GetSnmpObjectAt(1);
            responsePdu = (SnmpSequence) full.GetSnmpObjectAt(2);
            // Both recognized versions read the same four PDU slots: timeStamp gets the first
            // integer, gtc and stc the next two. Any other version leaves varList null, so the
            // GetVars call below throws NullReferenceException.
            if ((int) version.GetValue() == 0) {
                timeStamp = (SnmpInteger) responsePdu.GetSnmpObjectAt(0);
                gtc = (SnmpInteger) responsePdu.GetSnmpObjectAt(1);
                stc = (SnmpInteger) responsePdu.GetSnmpObjectAt(2);
                varList = (SnmpSequence) responsePdu.GetSnmpObjectAt(3);
            } else if ((int) version.GetValue() == 1) {
                timeStamp = (SnmpInteger) responsePdu.GetSnmpObjectAt(0);
                gtc = (SnmpInteger) responsePdu.GetSnmpObjectAt(1);
                stc = (SnmpInteger) responsePdu.GetSnmpObjectAt(2);
                varList = (SnmpSequence) responsePdu.GetSnmpObjectAt(3);
            }
            GetVars(varList);
        }

        private static void ParseVarList(SnmpSequence seq) {
            foreach (var t in seq.Sequence) {
                var tmpSeq = t as SnmpSequence;
                if (tmpSeq != null) {
                    ParseVarList(tmpSeq);
                }
            }
        }

        public string GetVarList() {
            var echo = new StringBuilder();
            // Hashtable enumeration order is unspecified, so the lines need not follow the reply's
            // order.
            foreach (DictionaryEntry pair in varListTable) {
                echo.Append(string.Format("Key = {0}, Value = {1}\n", pair.Key, pair.Value));
            }
            return echo.ToString();
        }

        private void GetVars(SnmpSequence seq) {
            foreach (var t in seq.Sequence) {
                var tmpSeq = t as SnmpSequence;
                if (tmpSeq != null) {
                    // Only two-element bindings (OID, value) are recorded. Key and value are both
                    // ToString results, so an integer shows in decimal, an octet string as ASCII
                    // and a SnmpNull as "Null".
                    if (tmpSeq.Size() == 2) {
                        var key = tmpSeq.GetSnmpObjectAt(0).ToString();
                        var val = tmpSeq.GetSnmpObjectAt(1).ToString();

                        // Hashtable.Add throws ArgumentException if the same OID text appears
                        // twice in one reply.
                        varListTable.Add(key, val);
                    } else ParseVarList(tmpSeq);
                }
            }
        }

        public Hashtable GetVars() {
            return varListTable;
        }

        public string GetVersion() {
            return version.ToString();
        }

        public string GetGtc() {
            return gtc.ToString();
        }

        public string GetStc() {
            return stc.ToString();
        }

        public string GetTimeStamp() {
            return timeStamp.ToString();
        }

        public bool ContainsKey(string key) {
            return varListTable.ContainsKey(key);
        }

        public string GetValue(string key) {
            // Returns "" when no key equals the argument.
            foreach (DictionaryEntry item in varListTable)
                if (item.Key.Equals(key))
                    return (string) item.Value;
            return "";
        }
    }
}
