/*
 * Base for PDU parts made of an ordered list of child fields plus a TLV collection. Encoding
 * concatenates each child's encoding in list order. Decoding walks the same list, lets each child
 * consume bytes, and then stores the exact slice consumed as that child's OriginalBytes.
 * Subclasses fill the list through the CreateFields and AddFields hooks, which the byte-array
 * constructor calls before decoding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUSegment : OzSmpp_PDUField
    {
        #region Class attributes
        private List<OzSmpp_PDUField> _fields;
        private OzSmpp_PDUFieldTLVCollection _tlvs;
        public List<OzSmpp_PDUField> Fields => _fields;
        public OzSmpp_PDUFieldTLVCollection TLVs => _tlvs;
        #endregion

        #region Contructors

        public OzSmpp_PDUSegment()
            : base()
        {
            init();
        }

        /// <summary>
        /// CreateFields and AddFields are virtual calls made from this constructor, so a subclass
        /// override runs before that subclass's own constructor body. Decoding is skipped when they
        /// add no fields, and its boolean result is not kept; a failure shows only in errorMessage.
        /// </summary>
        public OzSmpp_PDUSegment(byte[] bytes)
            : base(bytes)
        {
            init();

            CreateFields();
            AddFields();

            int pos = 0;

            if (Fields.Count > 0)
                this.Decode(bytes, ref pos, ref this.errorMessage);
        }

        #endregion

        #region Methods

        private void init() 
        {
            _tlvs = new OzSmpp_PDUFieldTLVCollection();
            _fields = new List<OzSmpp_PDUField>();
        }

        /// <summary>
        /// For implementing classes to implement in order to create fields of this pdu segment
        /// </summary>
        public virtual void CreateFields()
        {

        }

        /// <summary>
        /// For implementing classes to implement in order to add fields to collection "Fields"
        /// </summary>
        public virtual void AddFields()
        {
            
        }

        /// <summary>
        /// Attribute which gives the length of the PDU segment in byte-units
        /// </summary>
        public uint Length => (uint)this.Encode().Length;

        public override byte[] Encode()
        {
            List<byte[]> byteFields = GetByteFields();

            var totalLength = 0;

            foreach (var byteField in byteFields)
            {
                totalLength += byteField.Length;            
            }

            byte[] ret = new byte[totalLength];

            var pos = 0;
            foreach (var byteField in byteFields)
            {
                // Zero-length encodings are skipped, so empty optional fields add nothing.
                if (byteField.Length > 0)
                {
                    Buffer.BlockCopy(byteField, 0, ret, pos, byteField.Length);
                    pos += byteField.Length;
                }
            }

            return ret;
        }

        private List<byte[]> GetByteFields()
        {
            List<byte[]> byteFields = new List<byte[]>();

            foreach (OzSmpp_PDUField field in Fields)
            {
                // Null entries are skipped, so a list slot can stay empty without breaking
                // encoding.
                if (field != null)
                {
                    byte[] bytes = field.Encode();
                    byteFields.Add(bytes);
                }
            }
            return byteFields;
        }


        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            foreach (OzSmpp_PDUField field in Fields)
            {
                // Reaching the end of the buffer counts as success, so trailing fields missing
                // from the bytes keep their current values. Example: a buffer that ends after two
                // of four fields returns true with the last two untouched.
                if (pos >= pdu.Length)
                {
                    return true;
                }

                var startPos = pos;
                if (!field.Decode(pdu, ref pos, ref errorMessage))
                {
                    return false;
                }

                // The slice copied here replaces whatever OriginalBytes the child set itself.
                var length = pos - startPos;
                field.OriginalBytes = new byte[length];
                Buffer.BlockCopy(pdu, startPos, field.OriginalBytes, 0, length);
            }

            return true;
        }


        /// <summary>
        /// For subclasses that end with TLVs; the consumed bytes are kept in the collection's
        /// OriginalBytes even when decoding fails partway.
        /// </summary>
        protected bool DecodeTLVs(byte[] pdu, ref int pos, ref string errorMessage)
        {
            var startPos = pos;
            var ret = _tlvs.Decode(pdu, ref pos, ref errorMessage);

            var length = pos - startPos;

            _tlvs.OriginalBytes = new byte[length];
            Buffer.BlockCopy(pdu, startPos, _tlvs.OriginalBytes, 0, length);

            return ret;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(CyneTraStrings.ToHexString(Encode()));
            foreach (OzSmpp_PDUField field in Fields)
            {
                string cmnd = CyneTraStrings.Trim(field.ToString());
                sb.AppendLine(cmnd);
            }

            var description = this.GetDescription();
            // The generic ManagedItem description is left out of the dump.
            if (description != "ManagedItem")
            {
                sb.AppendLine(description);
            }

            return sb.ToString();
        }
        #endregion
    }
}
