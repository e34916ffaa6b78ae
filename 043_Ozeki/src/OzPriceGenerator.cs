/*
 * Serializable managed item with an empty constructor. Its only method, GetPrice, is private and
 * returns a new OzPrice.
 */
using Ozeki.OzA_AbstractForm_adds;
using Ozeki.OzA_AbstractList_adds; 
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzPriceGenerator", Namespace = "Ozeki")]
    public class OzPriceGenerator : OzManagedItem
    { 
        public OzPriceGenerator()
        {

        }
        OzPrice GetPrice()
        {
            return new OzPrice();
        }
    }
}
