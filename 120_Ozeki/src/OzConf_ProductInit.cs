using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    ///     The class represents the initial configuration by product.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_ProductInit", Namespace="Ozeki")]
    [OzA_NiceTypeName("Product init configuration")]
    public class OzConf_ProductInit : OzConf
    {
        /// <summary>
        /// This name is also used as the ID set in the constructor, so a lookup by ID uses this
        /// string.
        /// </summary>
        public const string ConfigurationName = "Product init configuration";

        /// <summary>
        ///     Name of the product that Ozeki is licensed by
        /// </summary>
        [DataMember]
        public string ProductName { get; set; }

        /// <summary>
        ///     Version of the product that Ozeki is licensed by
        /// </summary>
        [DataMember]
        public string ProductVersion { get; set; }

        [DataMember]
        public string Domain { get; set; }

        /// <summary>
        ///     Create an OzConf_ProductInit object.
        /// </summary>
        public OzConf_ProductInit() : base("Product init configuration") { ID = ConfigurationName; }
    }
}
