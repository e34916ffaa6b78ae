using System.Runtime.Serialization;
using System;
using System.Security;
using System.Security.Cryptography;

namespace Ozeki;

/// <summary>
/// Configuration class for the AccSec protocol.
/// The name of the core will be "enc:" followed by the md5 hash of the key + "ozeki"
/// </summary>
[DataContract(Name = "OzConf_P_AccSec", Namespace = "Ozeki")]
public class OzConf_P_AccSec : OzConf_P
{
    public string encryptionKey;
    public OzConf_P_AccSec(string key)
        : base("enc:" + CyneTraStrings.md5(key + "ozeki"))
    {
        encryptionKey = key;
    }
    /// <summary>
    /// Recomputed from encryptionKey on every read, so it only matches the name given to the base
    /// constructor while the key is left unchanged.
    /// </summary>
    public String Name { get { return "enc:" + CyneTraStrings.md5(encryptionKey + "ozeki"); } }
}
