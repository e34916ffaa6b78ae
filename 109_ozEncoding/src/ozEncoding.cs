/*
 * Abstract base for the text converters. It defines integer codes for encoding policies, character
 * sets and per-call results, and exposes one lazily created shared instance of each concrete
 * converter through static properties. Subclasses implement the two result-reporting conversion
 * methods, and the one-argument overloads call those methods and discard the result code.
 */
using System;

namespace ozEncoding
{
    public abstract class ozEncoding
    {
        public const int ENCODING_POLICY_UNDEFINED = 0;
        public const int ENCODING_POLICY_BESTMATCH = 1;
        public const int ENCODING_POLICY_TRANSFORMABLE = 2;
        public const int ENCODING_POLICY_ENFORCE = 3;
        
        public const int CHARSET_UNDEFINED = 0;
        public const int CHARSET_GSM7BIT = 1;
        public const int CHARSET_IRA = 2;
        public const int CHARSET_ISO_8859_1 = 3;
        public const int CHARSET_UTF8 = 4;
        public const int CHARSET_UCS2 = 5;

        // they identify the result of an actual encoding or decoding run
        public const int ENCODING_RESULT_ERROR = -1;
        public const int ENCODING_RESULT_ALLACCEPTED = 0;
        public const int ENCODING_RESULT_ALLACCEPTEDWITHTRANSFORMATIONS = 1;
        public const int ENCODING_RESULT_SOMENOTACCEPTED = 2;

        #region singletons
        /// <summary>
        /// One lock guards the creation of all five shared instances. The volatile fields let the
        /// unlocked first check see a fully published instance.
        /// </summary>
        private static readonly Object lockObj = new object();
        private static volatile ozEncoding GSM7bitEncoding;
        private static volatile ozEncoding IRAEncoding;
        private static volatile ozEncoding CIMD2Encoding;
        private static volatile ozEncoding IA5_AT_Encoding;
        private static volatile ozEncoding IA5_AO_Encoding;

        public static ozEncoding GSM7bit
        {
            get
            {
                // Double-checked creation, repeated in each property below: the unlocked test
                // skips the lock once the instance exists. The second test inside the lock stops
                // two threads that both saw null from creating two instances.
                if (GSM7bitEncoding == null)
                    lock (lockObj)
                    {
                        if (GSM7bitEncoding == null)
                            GSM7bitEncoding = new ozGSM7bitEncoding();
                    }
                return GSM7bitEncoding;
            }
        }

        public static ozEncoding IA5_AT
        {
            get
            {
                if (IA5_AT_Encoding == null)
                    lock (lockObj)
                    {
                        if (IA5_AT_Encoding == null)
                            IA5_AT_Encoding = new ozIA5_ATEncoding();
                    }
                return IA5_AT_Encoding;
            }
        }

        public static ozEncoding IA5_AO
        {
            get
            {
                if (IA5_AO_Encoding == null)
                    lock (lockObj)
                    {
                        if (IA5_AO_Encoding == null)
                            IA5_AO_Encoding = new ozIA5_AOEncoding();
                    }
                return IA5_AO_Encoding;
            }
        }

        public static ozEncoding IRA
        {
            get
            {
                if (IRAEncoding == null)
                    lock (lockObj)
                    {
                        if (IRAEncoding == null)
                            IRAEncoding = new ozIRAEncoding();
                    }
                return IRAEncoding;
            }
        }

        public static ozEncoding CIMD2
        {
            get
            {
                if (CIMD2Encoding == null)
                    lock (lockObj)
                    {
                        if (CIMD2Encoding == null)
                            CIMD2Encoding = new ozCIMD2Encoding();
                    }
                return CIMD2Encoding;
            }
        }
        #endregion

        /// <summary>
        /// Implementations report through encodingResult one of the ENCODING_RESULT codes above.
        /// </summary>
        abstract public string GetEncodedString(string instr, out int encodingResult);
        public virtual string GetEncodedString(string instr)
        {
            // The discard drops the result code, so a caller of this overload cannot tell whether
            // any characters were replaced.
            return GetEncodedString(instr, out _);
        }

        abstract public string GetDecodedString(string instr, out int encodingResult);
        public virtual string GetDecodedString(string instr)
        {
            return GetDecodedString(instr, out _);
        }

        /// <summary>
        /// Starts as ENCODING_POLICY_BESTMATCH for every subclass instance.
        /// </summary>
        protected int defaultEncodingPolicy = ENCODING_POLICY_BESTMATCH;
    }
}
