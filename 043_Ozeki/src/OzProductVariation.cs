using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// One choice of a product's variation (OzProduct.Variations: variation name -> choices).
    /// </summary>
    [DataContract(Name = "OzProductVariation", Namespace = "Ozeki")]
    public class OzProductVariation
    {
    }
}
