/*
 * Common base for every SNMP value: getting and setting the value, BER encoding, and text form.
 */
namespace OzSnmpLibrary {
    public abstract class SnmpObject {
        public abstract object GetValue();
        public abstract void SetValue(object o);

        public abstract byte[] GetBerEncoding();

        public abstract override string ToString();
    }
}
