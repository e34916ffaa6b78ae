/*
 * Holds the read and write wait times, in seconds, that configure the interceptor layer; both are
 * set once at construction and serialized with the data contract.
 */
using Ozeki;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_Interceptor", Namespace = "Ozeki")]
    public class OzConf_P_Interceptor : OzConf_P
    {
        #region Properties

        public int ReadTimeOut { get; private set; }

        public int WriteTimeOut { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The name-only form gives zero for both times, so the interceptor does not hold packets.
        /// </summary>
        public OzConf_P_Interceptor(string name)
            : this(0, 0, name)
        {
        }

        public OzConf_P_Interceptor(int readTimeOut, int writeTimeOut, string name = "Interceptor")
            : base(name)
        {
            this.ReadTimeOut = readTimeOut;
            this.WriteTimeOut = writeTimeOut;
        }

        #endregion
    }
}
