/*
 * Serializable SNPP layer configuration that adds nothing to the keep-alive settings it inherits.
 */
using Ozeki;
using System.Runtime.Serialization;


namespace Ozeki
{
    [DataContract(Name = "OzConf_SNPPClient", Namespace = "Ozeki")]
	public class OzConf_SNPPClient : OzConf_P_KeepAlive
	{
        #region CONSTRUCTORS
		public OzConf_SNPPClient()
		{
		}
        #endregion
	}
}
