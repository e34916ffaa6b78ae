using System;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Mobile phone character converter class. Base class for the various character set classes.
    /// </summary>
    public class OzSMSCharset
    {
        /// <summary>
        /// Encoding result of converting a string
        /// </summary>
        public enum EncodingResultType : byte
        {
            /// <summary>
            /// No missing characters
            /// </summary>
            ENCODING_RESULT_ALLACCEPTED = 0, 
            /// <summary>
            /// There are transformatons
            /// </summary>
            ENCODING_RESULT_ALLACCEPTEDWITHTRANSFORMATIONS = 1, 
            /// <summary>
            /// Some characters missing
            /// </summary>
            ENCODING_RESULT_SOMENOTACCEPTED = 2, 
        };

        /// <summary>
        /// Return the character encoding result
        /// </summary>
        /// <param name="instr"></param>
        /// <returns></returns>
        public string Encode(String instr)
        {
            EncodingResultType result;
            // Convenience overload that drops the result flag; callers that must know about lost
            // characters have to use the out overload.
            return Encode(instr, out result);
        }

        /// <summary>
        /// Return the encoded string
        /// </summary>
        /// <param name="instr">String to encode</param>
        /// <param name="encodingResult">Encoding type</param>
        /// <returns></returns>
        public virtual string Encode(String instr, out EncodingResultType encodingResult)
        {
            // The base class is a pass-through: it returns the input unchanged and always reports
            // all accepted.
            encodingResult = EncodingResultType.ENCODING_RESULT_ALLACCEPTED;
            return instr;
        }

        /// <summary>
        /// Return the character decoding result
        /// </summary>
        /// <param name="instr"></param>
        /// <returns></returns>
        public string Decode(String instr)
        {
            EncodingResultType result;
            return Decode(instr, out result);
        }

        /// <summary>
        /// Return the decoded string
        /// </summary>
        /// <param name="instr"></param>
        /// <param name="encodingResult"></param>
        /// <returns></returns>
        public virtual string Decode(String instr, out EncodingResultType encodingResult)
        {
            // Pass-through decoding, same as Encode; derived charsets override both methods.
            encodingResult = EncodingResultType.ENCODING_RESULT_ALLACCEPTED;
            return instr;
        }
    }
}
