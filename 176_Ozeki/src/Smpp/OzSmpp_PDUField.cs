using System.Text;

namespace Ozeki.Smpp
{
    /// <summary>
    /// This class represents a SMPP PDU field in its raw byte
    /// representation as sent or received in raw bytes. In this
    /// base class it is left up to implementations of this class
    /// to implement method encode, decode and also property bytes. (As
    /// this class inherits from OzMsgA.
    /// </summary>
    public class OzSmpp_PDUField : OzSMSA
    {

        /// <summary>
        /// Holds the raw bytes of the field. Subclasses that do not override Encode send these
        /// bytes as they stand.
        /// </summary>
        public byte[] OriginalBytes;

        public bool decoded;

        public string errorMessage;

        public string ErrorMessage => errorMessage;

        /// <summary>
        /// Reading Bytes encodes afresh every time, and writing it decodes. A value that is
        /// assigned and read back can therefore differ.
        /// </summary>
        public override byte[] Bytes
        {
            get { return Encode(); }
            set { DecodeBytes(value); }
        }

        /// <summary>
        /// Method to handle encoding of this field into raw bytes
        /// </summary>
        /// <returns>Encoding result of this field</returns>
        public virtual byte[] Encode()
        {
            return OriginalBytes;
        }

        /// <summary>
        /// Handles decoding of raw bytes into actual 
        /// </summary>
        /// <param name="bytesOfField"></param>
        public virtual void DecodeBytes(byte[] bytesOfField)
        {
            OriginalBytes = bytesOfField;
        }

        /// <summary>
        /// Fields that do not override this always fail, with a message naming their type.
        /// </summary>
        public virtual bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            errorMessage = "Decode function was not overriden for field " + this.GetType().Name;
            return false;
        }


        public OzSmpp_PDUField()
            :base()
        {
            decoded = false;
        }

        /// <summary>
        /// Constructor to be used when decoding PDU.
        /// </summary>
        /// <param name="bytes"></param>
        public OzSmpp_PDUField(byte[] bytes) : this()
        {
            // Marks the field as decoded from bytes as opposed to built in code.
            OriginalBytes = bytes;
            decoded = true;
        }

        #region Overriden methods from OzSMSA

        public override string GetDescription()
        {
            return EntityDescription.NiceTypeName;
        }

    public override string ToString()
    {
        return CyneTraStrings.ToHexString(Encode()) + " - " + GetDescription() + "\n";
    }

    /// <summary>
    /// Only the encoded bytes are carried over into the new message.
    /// </summary>
    public virtual OzMsgA ToMsgA()
        {
            return new OzSMSA()
            {
                Bytes = Bytes
            };
        }

        public virtual void FromMsgA(OzMsgA smsa)
        {

        }


        #endregion
    }
}
