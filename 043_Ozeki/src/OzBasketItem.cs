/*
 * Describes one line of a basket as a set of serializable public fields: the product and its
 * variation, quantity, unit and total price, delivery method, price and time, and the delivery
 * address. Most fields carry an OzA_List column label and an OzA_Form editor type: a text box for
 * most, and a text area for the address. Variation and DeliveryMethod have only DataMember. The
 * class holds no logic of its own.
 */
using Ozeki.OzA_AList_adds;
using Ozeki.OzA_AbstractList_adds;
using Ozeki.OzA_AbstractForm_adds;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    public class OzBasketItem : OzManagedItem
    {
        [DataMember]
        [OzA_List("Product")]
        [OzA_Form("Product", Type = typeof(OzGPC_TextBox))]
        public string ProductID;
        [DataMember]
        public Dictionary<string, string> Variation; // String [tipus, meret, szín], (string = variáció tag, sring = értéke)
        [DataMember]
        [OzA_List("Product name")]
        [OzA_Form("ProductName", Type = typeof(OzGPC_TextBox))]
        public string ProductName;
        [DataMember]
        [OzA_List("Product image")]
        [OzA_Form("ProductImage", Type = typeof(OzGPC_TextBox))]
        public string ProductImagePath;
        [DataMember]
        [OzA_List("Product description")]
        [OzA_Form("ProductDescription", Type = typeof(OzGPC_TextBox))]
        public string ProductDescription;
        /// <summary>
        /// Quantity is stored as a string, so it must be parsed before it is used in any price
        /// arithmetic.
        /// </summary>
        [DataMember]
        [OzA_List("Quantity")]
        [OzA_Form("Quantity", Type = typeof(OzGPC_TextBox))]
        public string Quantity;
        [DataMember]
        [OzA_List("UnitPrice")]
	    [OzA_Form("UnitPrice", Type = typeof(OzGPC_TextBox))]
        public OzPrice UnitPrice;
        /// <summary>
        /// Nothing in this class computes TotalPrice. Whoever fills the item must set it to match
        /// UnitPrice and Quantity.
        /// </summary>
        [DataMember]
        [OzA_List("TotalPrice")]
        [OzA_Form("TotalPrice", Type = typeof(OzGPC_TextBox))]
        public OzPrice TotalPrice; // UnitPrice x Quantity
        // Shipping informations
        [DataMember]
        public OzDeliveryMethod DeliveryMethod;
        [DataMember]
        [OzA_List("DeliveryPrice")]
        [OzA_Form("DeliveryPrice", Type = typeof(OzGPC_TextBox))]
        public OzPrice DeliveryPrice;
        /// <summary>
        /// This is an int. The other delivery fields are strings or OzPrice.
        /// </summary>
        [DataMember]
        [OzA_List("DeliveryTime")]
        [OzA_Form("DeliveryTime", Type = typeof(OzGPC_TextBox))]
        public int DeliveryTimeInHours;
        // Address informations
        [DataMember]
        [OzA_List("DeliveryAddress")]
        [OzA_Form("DeliveryAddress", Type = typeof(OzGPC_TextArea))]
        public string DeliveryAddress;
        [DataMember]
        [OzA_List("DeliveryAddressID")]
        [OzA_Form("DeliveryAddressID", Type = typeof(OzGPC_TextBox))]
        public string DeliveryAddressID;
    }
}
