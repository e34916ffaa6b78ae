/*
 * Defines the base SNPP PDU type that all SNPP commands and replies derive from. It holds the raw
 * received line, an untyped Tag, the command keywords and the reply codes. It also declares the
 * two virtual methods subclasses override to write and read the line text.
 */
using Ozeki;


namespace Ozeki
{
    /// <summary>
    /// general SNPP PDU
    /// </summary>
    public class OzPDU_SNPP : OzPDU
    {

        /// <summary>
        /// any user defined object
        /// </summary>
        public object Tag = null;

        /// <summary>
        /// will be filled with received octets
        /// </summary>
        public string RawPDU;

        /// <summary>
        /// Command keywords used by the operation subclasses, for example RESE for the keep-alive
        /// reset.
        /// </summary>
        public const string SNPP_OT_PAGE = @"PAGE";
        public const string SNPP_OT_MESS = @"MESS";
        public const string SNPP_OT_SEND = @"SEND";
        public const string SNPP_OT_RESE = @"RESE";
        public const string SNPP_OT_QUIT = @"QUIT";

        /// <summary>
        /// Numeric reply codes; OzP_SNPP treats codes 200 to 399 as positive replies.
        /// </summary>
        public const int SNPP_RES_GWREADY = 220;
        public const int SNPP_RES_OK = 250;
        public const int SNPP_RES_BYE = 221;
        public const int SNPP_ERR_FATALERROR = 421;
        public const int SNPP_ERR_COMMANDNOTIMPLEMENTED = 500;
        public const int SNPP_ERR_MESSAGEERROR = 503;
        public const int SNPP_ERR_FAILED = 550;
        public const int SNPP_ERR_FAILEDTECHNICAL = 554;

        #region CONSTRUCTORS
        public OzPDU_SNPP()
        {
        }
        #endregion

        //--------------------------------------------------------------------------


        public override string ToString()
        {
            // Returns the runtime type name, not protocol text.
            return this.GetType().ToString();
        }

        /// <summary>
        /// Default wire text falls back to the type name; subclasses override it to produce the
        /// real SNPP line.
        /// </summary>
        public virtual string ToPDUString()
        {
            return ToString();
        }

        /// <summary>
        /// Base parsing does nothing; each subclass reads its own fields from the line.
        /// </summary>
        public virtual void SetValuesFromString(OzLogSource logSource, string data)
        {
            //nothing
        }
    }
}
